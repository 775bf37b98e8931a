/*
 * Shape that a Modbus device element's JSON Content is converted to; ModbusDeviceElement reads
 * register type, address, optional bits, security and ModbusId from it.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Jaltelio.DST.Framework;

    public class ModbusProfileDeviceElementContentContract
    {
        public string Name { get; set; }

        public ModbusRegisterType RegisterType { get; set; }

        public ModbusBitsAndAddressContract Address { get; set; }

        public ModbusBitsAndAddressContract Bits { get; set; }

        public string Security { get; set; }

        public byte? ModbusId { get; set; }
    }
}
