/*
 * The five arithmetic operators an expression node applies to its operands; serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementPropertyExpressionOperator {
        Add,
        Subtract,
        Multiply,
        Divide,
        Modulo
    }
}
