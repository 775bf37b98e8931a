/*
 * Holds the ModbusId taken from a profile's content; Profile builds it only for Modbus profiles.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    public class ModbusProfileContent
    {
        public ModbusProfileContent(ModbusProfileContentContract contract)
        {
            this.ModbusId = contract.ModbusId;
        }

        public byte ModbusId { get; }
    }
}
