/*
 * Deserialized form of a Modbus profile's Content object, carrying only ModbusId.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    public class ModbusProfileContentContract
    {
        public byte ModbusId { get; set; }
    }
}
