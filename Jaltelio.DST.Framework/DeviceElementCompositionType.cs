/*
 * Chooses which member of DeviceElementCompositionContract composes a value; serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementCompositionType {
        Mapping,
        Formatting,
        Computation,
        Callback,
        Timestamp
    }
}
