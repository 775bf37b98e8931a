/*
 * Records that a device used a firmware id at a given time.
 */
using System;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework
{
    public interface IDeviceFirmwareUsage
    {
        IDevice Device { get; }
        DateTime Timestamp { get; }
        string FirmwareId { get; }
    }
}
