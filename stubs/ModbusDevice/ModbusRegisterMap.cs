// Stand-in for a Modbus device's memory: the coils, discrete inputs, holding and input registers of one unit (slave ID).
// An address that is not in a table does not exist on the device (requests for it get "illegal data address").
using System.Collections.Generic;

namespace ModbusDevice
{
    public class ModbusRegisterMap
    {
        public Dictionary<ushort, bool> Coils { get; } = new Dictionary<ushort, bool>();

        public Dictionary<ushort, bool> DiscreteInputs { get; } = new Dictionary<ushort, bool>();

        public Dictionary<ushort, ushort> HoldingRegisters { get; } = new Dictionary<ushort, ushort>();

        public Dictionary<ushort, ushort> InputRegisters { get; } = new Dictionary<ushort, ushort>();
    }
}
