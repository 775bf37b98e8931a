/*
 * Event data listing changed device element names. The names are copied into an array, so later
 * changes to the given sequence don't show.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.Framework
{
    public class SimulatorValuesChangedEventArgs : EventArgs
    {
        public SimulatorValuesChangedEventArgs(IEnumerable<string> deviceElementNames)
        {
            DeviceElementNames = deviceElementNames.ToArray();
        }

        public string[] DeviceElementNames { get; }
    }
}
