/*
 * Builds a Modbus raw dump definition by deserializing the contract's JSON content into lists of
 * holding registers and relay registers. Each register keeps an address and an optional Modbus id.
 */
namespace Jaltelio.DST.Framework
{
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Jaltelio.DST.Framework.Contracts;

    public class ModbusDeviceRawDumpDefinition : DeviceRawDumpDefinitionBase
    {
        public ModbusDeviceRawDumpDefinition(DeviceRawDumpDefinitionContract contract)
            : base(contract)
        {
            // The Content JSON is read only once, here; Holding and Relay are each turned into
            // arrays of register definitions.
            var content = contract.Content.ToObject<ModbusDeviceRawDumpContentDefinitionContract>();

            this.Holding = content.Holding
                .OrEmpty()
                .Select(c => new ModbusDeviceRawDumpRegisterDefinition(c))
                .ToArray();

            this.Relay = content.Relay
                .OrEmpty()
                .Select(c => new ModbusDeviceRawDumpRegisterDefinition(c))
                .ToArray();
        }

        public ModbusDeviceRawDumpRegisterDefinition[] Holding { get; }
        public ModbusDeviceRawDumpRegisterDefinition[] Relay { get;}
    }
    
    public class ModbusDeviceRawDumpRegisterDefinition
    {
        public ModbusDeviceRawDumpRegisterDefinition(ModbusDeviceRawDumpRegisterDefinitionContract contract)
        {
            this.Address = contract.Address;
            this.ModbusId = contract.ModbusId;
        }

        public ushort Address { get; }
        /// <summary>
        /// Nullable, so a register entry may leave the id unspecified.
        /// </summary>
        public byte? ModbusId { get; }
    }
}
