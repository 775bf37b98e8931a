/*
 * Defines a firmware package and the device events it raises. A package bundles identity and
 * display text, compatible product ids and device element conditions, and its firmware files. It
 * also carries reset, raw and factory reset configurations, and it inherits event handlers and
 * sequences through IEventHandlerProvider. Its Events map package-level occasions to device
 * events. Those occasions are named for the whole run, for the batch of files and for each file.
 * Each device event pairs a target with an event name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework.Firmware
{
    /// <summary>
    /// A device event reference: Target says where it is directed and EventName says which event.
    /// </summary>
    public interface IDeviceEvent
    {
        DeviceEventTarget Target { get; }
        string EventName { get; }
    }

    public interface IFirmwarePackage : IEventHandlerProvider
    {
        string Id { get; }
        string Name { get; }
        string DisplayName { get; }
        System.IO.DirectoryInfo Directory { get; }
        string Version { get; }
        DateTime CreationDate { get; }
        string Description { get; }
        bool IsExclusiveModeRequired { get; }
        string SuccessMessageStringId { get; }
        string ErrorMessageStringId { get; }
        /// <summary>
        /// This is a System.Version, unlike the package's string Version, so it compares component
        /// by component; for example, 2.10 is greater than 2.9.
        /// </summary>
        Version MinimumDSTversion { get; }

        IEnumerable<string> CompatibleProductIds { get; }
        IEnumerable<DeviceElementCondition> Conditions { get; }
        IEnumerable<DeviceElementCondition> NotificationConditions { get; }
        IEnumerable<IFirmwareFile> FirmwareFiles { get; }
        IResetConfiguration ResetConfiguration { get; }

        IRawConfiguration RawConfiguration { get; }
        IFactoryReset FactoryReset { get; }
        Dictionary<FirmwarePackageEventOccasion, IDeviceEvent[]> Events { get; }

        IEnumerable<string> GetReferencedDeviceElementNames();
    }

    /// <summary>
    /// Unlike the file-level occasions, these add stages around the batch of firmware files and
    /// around each single file.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirmwarePackageEventOccasion
    {
        // Note: Values are used as index. Must start from zero and keep sequential.
        // Note: Keep synced with FirmwareFileEventOccasion whenever applicable.

        Begin,
        End,
        BeforeFiles,
        AfterFiles,
        BeforeEachFile,
        AfterEachFile
    }
}
