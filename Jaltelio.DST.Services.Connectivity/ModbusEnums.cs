/*
 * Names the four Modbus register kinds, and whether bits and addresses are single or a range.
 */
using System.Runtime.Serialization;

namespace Jaltelio.DST.Services.Connectivity
{
    public enum ModbusRegisterType
    {
        Holding,
        Coil,
        AnalogIn,
        DigitalIn
    }

    public enum ModbusBitsAndAddressType
    {
        /// <summary>
        /// EnumMember gives these values the lowercase serialized names "single" and "range"
        /// instead of their member names.
        /// </summary>
        [EnumMember(Value = "single")]
        Single,

        [EnumMember(Value = "range")]
        Range
    }
}
