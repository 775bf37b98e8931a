/*
 * Stores a raw register dump from one device, tagged with its serial number, time, definition name
 * and protocol. Content stays untyped JSON. The Modbus classes give one shape it can be read into,
 * as lists of holding and relay registers.
 */
using Newtonsoft.Json.Linq;
using System;
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Framework.Contracts
{
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class DeviceRawDumpContract
    {
        public string SerialNumber { get; set; }
        public DateTime TimeStamp { get; set; }
        public string DefinitionName { get; set; }
        public ProtocolType Protocol { get; set; }
        public JObject Content { get; set; }
    }

    public class ModbusDeviceRawDumpContentContract
    {
        public ModbusDeviceRawDumpRegisterContract[] Holding { get; set; }
        public ModbusDeviceRawDumpRegisterContract[] Relay { get; set; }
    }

    public class ModbusDeviceRawDumpRegisterContract
    {
        public ushort Address { get; set; }
        public ushort Value { get; set; }
        /// <summary>
        /// Nullable, so a register may carry no Modbus id.
        /// </summary>
        public byte? ModbusId { get; set; }
    }

}
