/*
 * Versioned record of which firmware id was in use as of a given timestamp.
 */
using System;

namespace Jaltelio.DST.Framework.Contracts
{
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class DeviceFirmwareUsageContract
    {
        public DateTime Timestamp { get; set; }
        public string FirmwareId { get; set; }
    }
}
