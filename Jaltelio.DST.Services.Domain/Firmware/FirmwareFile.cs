/*
 * Builds the domain model of one firmware file in a package from its deserialized
 * FirmwareFileContract. The constructor copies the scalar values and turns the raw contract
 * collections into typed objects: conditions become DeviceElementCondition, each method token
 * becomes a FirmwareApplicationMethodDescriptor, and event tokens become DeviceEvent arrays
 * grouped by FirmwareFileEventOccasion. Every projection is materialized with ToArray, so the
 * contract is read once, during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    public class FirmwareFile : IFirmwareFile
    {
        public FirmwareFile(FirmwarePackage package, FirmwareFileContract contract)
        {
            this.Package = package;
            this.Path = contract.File;
            this.Version = contract.Version;
            this.IsManualRestartRequired = contract.IsManualRestartRequired;
            this.ManualRestartMessage = contract.ManualRestartMessage;
            this.ConnectionMode = contract.ConnectionMode;
            this.Conditions = contract.Conditions
                .OrEmpty()
                .Select(c => new DeviceElementCondition(c))
                .ToArray();

            // A method token may be a bare string or an object, and FromJToken turns either form
            // into a descriptor contract before the descriptor is built.
            this.ApplicationMethods = contract.Methods
                .OrEmpty()
                .Select(t => new FirmwareApplicationMethodDescriptor(FirmwareApplicationMethodDescriptorContract.FromJToken(t)))
                .ToArray();

            // The result keeps the contract's occasion keys. Each JToken array is converted
            // element by element and exposed as IDeviceEvent[].
            this.Events = contract.Events
                .OrEmpty()
                .ToDictionary(
                    p => p.Key,
                    p => p.Value
                    .Select(t => new DeviceEvent(DeviceEventContract.FromJToken(t)))
                    .Cast<IDeviceEvent>()
                    .ToArray()
                );
        }

        public FirmwarePackage Package { get; }

        public string Path { get; }

        public int Version { get; }

        public bool IsManualRestartRequired { get; }

        public string ManualRestartMessage { get; }

        public IEnumerable<DeviceElementCondition> Conditions { get; private set; }

        public FirmwareFileConnectionMode ConnectionMode { get; set;  }

        public IEnumerable<IFirmwareApplicationMethodDescriptor> ApplicationMethods { get; }

        public Dictionary<FirmwareFileEventOccasion, IDeviceEvent[]> Events { get; }
    }
}
