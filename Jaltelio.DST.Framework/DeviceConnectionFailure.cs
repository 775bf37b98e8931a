/*
 * Reasons a connection attempt can fail, with Unknown as the catch-all; JSON stores the member
 * name, so renaming one changes the text that is written and accepted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceConnectionFailure {
        NotResponding,
        NoSerialNumber,
        InvalidSerialNumber,
        PortAlreadyInUse,
        PortNotFound,
        UnableToReadIdentificationValues,
        UnableToLoadFullProductSupport,
        ProductMismatch,
        AdapterNotAvailable,
        NoLongerCompatible,
        ReconnectToDisconnectedDevice,
        Unknown
    }
}
