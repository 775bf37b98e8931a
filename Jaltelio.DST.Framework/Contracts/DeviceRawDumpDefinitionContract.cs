/*
 * Describes which registers a raw dump covers, under a title and a name. It mirrors the dump
 * contract's shape, but each Modbus register lists only an address and an optional Modbus id, with
 * no value.
 */
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Framework.Contracts
{
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class DeviceRawDumpDefinitionContract
    {
        public string Title { get; set; }
        public string Name { get; set; }
        public ProtocolType Protocol { get; set; }
        public JObject Content { get; set; }
    }

    public class ModbusDeviceRawDumpContentDefinitionContract
    {
        public ModbusDeviceRawDumpRegisterDefinitionContract[] Holding { get; set; }
        public ModbusDeviceRawDumpRegisterDefinitionContract[] Relay { get; set; }
    }

    public class ModbusDeviceRawDumpRegisterDefinitionContract
    {
        public ushort Address { get; set; }
        public byte? ModbusId { get; set; }
    }
}
