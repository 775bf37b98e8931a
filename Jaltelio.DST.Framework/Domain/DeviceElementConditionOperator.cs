/*
 * Operators for device element conditions, split into comparisons between two values and logical
 * combinators. Json.NET writes each member as its name rather than its number, so reordering
 * members does not change the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework.Domain
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementConditionOperator
    {
        // Binary operators

        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrequal,

        // Logical operators

        And,
        Or,
        Not
    }
}
