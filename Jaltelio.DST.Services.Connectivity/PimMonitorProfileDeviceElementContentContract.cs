/*
 * Shape that a PimMonitor element's JSON Content is converted to; a missing Index stays null, and
 * the element reads that as not indexed.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using System;
    using Jaltelio.DST.Framework;

    public class PimMonitorProfileDeviceElementContentContract
    {
        public string Name { get; set; }

        public PimMonitorPropertType PropertyType { get; set; }

        public string Key { get; set; }

        public int? Index { get; set; }

        public bool IsRange { get; set; }
    }
}
