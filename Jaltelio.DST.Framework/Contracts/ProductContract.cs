/*
 * Describes a product's full definition and its simulator data as JSON-ready classes.
 * ProductContract gathers identification settings, element definitions, conditions, event
 * handlers, sequences, raw dumps, alarms and layouts. Each layout holds one root container tree.
 * SimulatorContract refers to a product and a firmware by id, and lists starting element values
 * plus fault and delay settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    [Contract(1, 0)]
    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity")]
    public class ProductContract : ModelContract {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool NoSerialNumber { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string Version { get; set; }
        public string Identification { get; set; }
        public string IdentificationPattern { get; set; }
        public int Significance { get; set; }
        public bool IsAdapter { get; set; }
        /// <summary>
        /// Plain string arrays that stay null when absent, not empty.
        /// </summary>
        public string[] Adapters { get; set; }
        public string[] Versions { get; set; }
        public string SalesCode { get; set; }
        /// <summary>
        /// Nullable, so an omitted interval stays null rather than TimeSpan.Zero.
        /// </summary>
        public TimeSpan? HeartbeatInterval { get; set; }
        public DeviceElementConditionContract[] Conditions { get; set; }
        public DeviceElementDefinitionContract[] DeviceElements { get; set; }
        public DeviceEventHandlerDefinitionContract[] EventHandlers { get; set; }
        public DeviceSequenceDefinitionContract[] Sequences { get; set; }
        public DeviceRawDumpDefinitionContract[] RawDumps { get; set; }
        public ProductAlarmsContract Alarms { get; set; }
        public ProductLayoutContract[] Layouts { get; set; }
    }

    [Contract(1, 0)]
    public class ProductLayoutContract : ModelContract {
        public string Name { get; set; }
        public ProductLayoutContainerContract Root { get; set; }
    }

    /// <summary>
    /// Tagged as a 1.0 contract but not derived from ModelContract, so it has no Id; it points to
    /// its product and firmware through the ProductId and FirmwareId strings.
    /// </summary>
    [Contract(1,0)]
    [SuppressMessage("Performance", "CA1819:Properties should not return arrays")]
    public class SimulatorContract {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string ProductId { get; set; }
        public string FirmwareId { get; set; }
        public SimulatorDeviceElementValueContract[] Values { get; set; }
        public SimulatorSettingsContract Settings { get; set; }
    }

    public class SimulatorDeviceElementValueContract {
        public string Name { get; set; }
        /// <summary>
        /// Untyped, so it holds whatever the serializer produced for the JSON token.
        /// </summary>
        public object Value { get; set; }
    }

    public class SimulatorSettingsContract {
        /// <summary>
        /// The three error switches default to false when omitted.
        /// </summary>
        public bool IsFirmwareUpgradeErrorSimulationEnabled { get; set; }
        public bool IsIOErrorOnReadSimulationEnabled { get; set; }
        public bool IsIOErrorOnWriteSimulationEnabled { get; set; }
        /// <summary>
        /// Not nullable, so missing delays read as TimeSpan.Zero.
        /// </summary>
        public TimeSpan ReadValueDelay { get; set; }
        public TimeSpan WriteValueDelay { get; set; }
    }

    [Contract(1, 0)]
    public class SimulatorInfoContract {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
    }
}
