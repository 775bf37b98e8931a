/*
 * Separates a standard device element condition from a version condition; Json.NET writes each as
 * its member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework.Domain
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementConditionType
    {
        Standard,
        Version
    }
}
