/*
 * Describes one version of a product. Serial number, identification and software version each pair
 * a list of device element names with a formatting string. The product also carries its metadata,
 * device elements, raw dump definitions, alarms, layouts and compatibility conditions. IsAdapter
 * and AdapterProductIds describe adapter relations. Alarm indicators, resetters and tables are
 * listed and can also be fetched by name.
 */
using System;
using System.Collections.Generic;

namespace Jaltelio.DST.Framework
{
    public interface IProduct : IEventHandlerProvider, IModel
    {
        IProductMeta Meta { get; }
        string[] SerialNumberDeviceElementNames { get; }
        string SerialNumberFormatting { get; }
        string Identification { get; }
        string[] IdentificationDeviceElementNames { get; }
        string IdentificationFormatting { get; }
        string Version { get; }
        bool IsAdapter { get; }
        string[] AdapterProductIds { get; }
        string[] Versions { get; }
        string SalesCode { get; }
        /// <summary>
        /// SoftwareVersion and SoftwareVersionFormatting are the only settable members, so they can
        /// change on an existing product instance.
        /// </summary>
        string SoftwareVersion { get; set; }
        string SoftwareVersionFormatting { get; set; }
        string[] SoftwareVersionDeviceElementNames { get; }
        /// <summary>
        /// This is nullable, so a product can define no heartbeat interval.
        /// </summary>
        TimeSpan? HeartbeatInterval { get; }
        DeviceElementDefinition[] DeviceElements { get; }
        IDeviceRawDumpDefinition[] RawDumpDefinitions { get; }
        AlarmDefinition[] Alarms { get; }
        IEnumerable<IProductLayout> Layouts { get; }
        IEnumerable<AlarmIndicator> AlarmIndicators { get; }
        IEnumerable<AlarmResetter> AlarmResetters { get; }
        IEnumerable<AlarmTable> AlarmTables { get; }
        IEnumerable<DeviceElementCondition> CompatibilityConditions { get; }


        bool NoSerialNumber { get; }


        AlarmIndicator GetAlarmIndicator(string indicatorName);

        AlarmResetter GetAlarmResetter(string resetterName);

        AlarmTable GetAlarmTable(string tableName);
    }
}
