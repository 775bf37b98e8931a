/*
 * Describes one firmware file inside a package. It gives the file's path and version, the ways it
 * can be applied, any manual restart it needs, and the device events tied to each occasion during
 * application.
 */
using System;
using System.Collections.Generic;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework.Firmware
{
    public interface IFirmwareFile
    {
        string Path { get; }
        int Version { get; }

        bool IsManualRestartRequired { get; }
        string ManualRestartMessage { get; }
        /// <summary>
        /// This is the only settable member, so a caller can change the connection mode on an
        /// existing instance.
        /// </summary>
        FirmwareFileConnectionMode ConnectionMode { get; set; }

        IEnumerable<IFirmwareApplicationMethodDescriptor> ApplicationMethods { get; }
        /// <summary>
        /// Lookups here should use TryGetValue or ContainsKey, because the Dictionary indexer
        /// throws for an occasion that has no entry.
        /// </summary>
        Dictionary<FirmwareFileEventOccasion, IDeviceEvent[]> Events { get; }
    }
}
