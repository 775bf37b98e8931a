/*
 * Serial line settings as enums that Json.NET writes by member name. Members are numbered from
 * zero in declaration order, so their integer values are indexes and not physical values. For
 * example, casting Baud115200 gives 5 rather than 115200, and StopBits1 is 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SerialStopBits
    {
        StopBits1,
        StopBits2
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SerialParity
    {
        ParityNone,
        ParityOdd,
        ParityEven
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum SerialBaudRate
    {
        Baud9600,
        Baud19200,
        Baud28800,
        Baud38400,
        Baud57600,
        Baud115200
    }
}
