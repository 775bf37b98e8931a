using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework.Firmware
{
    /// <summary>
    /// JSON holds the names while code indexes by value, so neither renaming nor reordering is
    /// free.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirmwareFileEventOccasion
    {
        // Event during firmware application process

        // Note: Values are used as index. Must start from zero and keep sequential.
        // Note: Keep synced with FirmwarePackageEventOccasion whenever applicable.

        Begin,
        End,
        BeforeDisconnect,
        AfterDisconnect,
        BeforeReconnect,
        AfterReconnect
    }
}
