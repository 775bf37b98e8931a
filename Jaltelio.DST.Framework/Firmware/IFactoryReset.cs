/*
 * Describes a factory reset through its usage flags, the raw dump it carries and its device
 * element conditions.
 */
using Newtonsoft.Json;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework.Firmware
{
    public interface IFactoryReset
    {
        /// <summary>
        /// This is a flags value, so ManualUpgrade means both Manual and Upgrade apply.
        /// </summary>
        FactoryResetUsage Usage { get; }

        DeviceRawDumpContract RawDump { get; }

        DeviceElementCondition[] Conditions { get; }
    }
}
