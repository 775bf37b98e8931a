/*
 * Event data holding the device concerned, set once at construction.
 */
using System;

namespace Jaltelio.DST.Framework.Services
{
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }
}
