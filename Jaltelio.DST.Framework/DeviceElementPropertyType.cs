/*
 * Kind of a DeviceElementPropertyContract node; JSON uses the member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementPropertyType {
        Constant,
        Reference,
        Calculation,
        Lookup,
        Target
    }
}
