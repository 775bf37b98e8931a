/*
 * Whether a firmware file is applied with the device connected or disconnected, written to JSON by
 * member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework.Firmware
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirmwareFileConnectionMode
    {
        Connected,
        Disconnected
    }
}
