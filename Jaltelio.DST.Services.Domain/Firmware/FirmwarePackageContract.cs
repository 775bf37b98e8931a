/*
 * Declares the deserialization shapes of a firmware package description: the package itself, its
 * reset and raw configuration, its factory reset, firmware files, application method descriptors
 * and Modbus method parameters. Most of these are settable property bags with no behaviour. Parts
 * whose form varies, such as methods and events, are kept as raw JTokens and converted later, as
 * FirmwareFile does for the methods and events of a file.
 * FirmwareApplicationMethodDescriptorContract.FromJToken is the only logic, and it normalises the
 * two accepted forms of a method entry.
 */
using System;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Versioning;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    [Contract(1, 0)]
    public class FirmwarePackageContract
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public DateTime CreationDate { get; set; }

        public string[] CompatibleProducts { get; set; }

        public string MinimumDSTversion { get; set; }

        public string Certificate { get; set; }

        public DeviceElementConditionContract[] Conditions { get; set; }

        public DeviceElementConditionContract[] NotificationConditions { get; set; }

        public FirmwareFileContract[] Firmwares { get; set; }

        public ResetConfigurationContract ResetConfiguration { get; set; }
        public RawConfigurationContract RawConfiguration { get; set; }

        public FactoryResetContract FactoryReset { get; set; }

        public DeviceEventHandlerDefinitionContract[] EventHandlers { get; set; }

        public DeviceSequenceDefinitionContract[] Sequences { get; set; }

        public bool IsExclusiveModeRequired { get; set; }

        /// <summary>
        /// Package events stay as raw JToken arrays per occasion, with no typed conversion in this
        /// file.
        /// </summary>
        public Dictionary<FirmwarePackageEventOccasion, JToken[]> Events { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ResetConfigurationContract
    {
        public string File { get; set; }
        public ResetConfigurationValueContract[] Values { get; set; }
    }

    public class RawConfigurationContract
    {
        public string File { get; set; }
        public RawConfirationMode Mode { get; set; }
        public string DumpDefinitionName { get; set; }
    }

    public class FactoryResetContract
    {
        public string File { get; set; }
        /// <summary>
        /// Expected SHA-256 digest of File, held as text.
        /// </summary>
        public string Sha256 { get; set; }
        public FactoryResetUsage Usage { get; set; }

        public DeviceElementConditionContract[] Conditions { get; set; }
    }

    
    [Contract(1, 0)]
    public class ResetConfigurationFileContract
    {
        public ResetConfigurationValueContract[] Values { get; set; }
    }

    public class ResetConfigurationValueContract
    {
        public object Value { get; set; }

        public string Element { get; set; }
    }

    public class FirmwareFileContract
    {
        public string File { get; set; }
        public string Sha256 { get; set; }
        public int Version { get; set; }
        public bool IsManualRestartRequired { get; set; }
        public string ManualRestartMessage { get; set; }

        public DeviceElementConditionContract[] Conditions { get; set; }

        /// <summary>
        /// Each entry is either a string naming the method or an object with Method and Parameters,
        /// which is why the tokens stay raw until FromJToken reads them.
        /// </summary>
        public JToken[] Methods { get; set; }

        public FirmwareFileConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// Events indexed by event occasion
        /// </summary>
        public Dictionary<FirmwareFileEventOccasion, JToken[]> Events { get; set; }
    }

    public class FirmwareApplicationMethodDescriptorContract
    {
        public FirmwareApplicationMethod Method { get; set; }
        /// <summary>
        /// Null when the entry was a bare string, since FromJToken then sets only Method.
        /// </summary>
        public JObject Parameters { get; set; }

        public static FirmwareApplicationMethodDescriptorContract FromJToken(JToken token)
        {
            // A string token is converted straight to the enum, so a token holding a method name
            // yields a contract with that Method and null Parameters.
            if (token.Type == JTokenType.String)
            {
                return new FirmwareApplicationMethodDescriptorContract()
                {
                    Method = token.ToObject<FirmwareApplicationMethod>()
                };
            }

            // Any other token, normally an object, is deserialized by Newtonsoft property
            // matching. A token of a shape that cannot map to this class, such as an array, makes
            // ToObject throw.
            return token.ToObject<FirmwareApplicationMethodDescriptorContract>();
        }
    }

    /// <summary>
    /// Represents the parameters of the Modbus firmware application method
    /// </summary>
    public class FirmwareApplicationMethodModbusParametersContract
    {
        /// <summary>
        /// The nullable ModbusId, Delay and RecordLength let an omitted JSON value stay null rather
        /// than become 0, while an omitted FileIndex becomes 0.
        /// FirmwareApplicationMethodCCIParameters copies all ten properties unchanged.
        /// </summary>
        public byte? ModbusId { get; set; }
        public ushort FileIndex { get; set; }
        public int? Delay { get; set; }
        public byte? RecordLength { get; set; }
        public string TriggerResetElementName { get; set; }
        public string ResetStatusElementName { get; set; }
        public string TriggerUpgradeElementName { get; set; }
        public string UpgradeStatusElementName { get; set; }
        public string SWVersionMajorElementName { get; set; }
        public string SWVersionMinorElementName { get; set; }
    }
}
