/*
 * Element access rights, written and read in JSON as the short codes RO, WO and RW that EnumMember
 * gives, rather than the member names.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementAccess {
        [EnumMember(Value = "RO")] ReadOnly,
        [EnumMember(Value = "WO")] WriteOnly,
        [EnumMember(Value = "RW")] ReadWrite
    }
}
