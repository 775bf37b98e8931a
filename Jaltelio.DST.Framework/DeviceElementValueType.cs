/*
 * Element value kinds stored in a byte; JSON still uses member names through the converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;

namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceElementValueType : byte {
        Real,
        Integer,
        Boolean,
        String,
        Enumeration
    }
}
