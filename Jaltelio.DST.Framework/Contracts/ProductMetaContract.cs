/*
 * A product's summary: title, description, significance, whether its serial number may change, the
 * minimum application version it needs, and the connection presets offered for it.
 */
using System;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    [Contract(1, 0)]
    public class ProductMetaContract : ModelContract {
        public Version RequiredDSTVersion { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Significance { get; set; }
        public bool AllowSerialNumberChange { get; set; }
        public ConnectionPresetContract[] ConnectionPresets { get; set; }
    }

    public class ConnectionPresetContract {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Significance { get; set; }
        public Domain.Connectivity.BusType Bus { get; set; }
        public Domain.Connectivity.ProtocolType Protocol { get; set; }
        /// <summary>
        /// Starts as an empty JObject, so a preset read without Content still has an object to
        /// query.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Content { get; set; } = new Newtonsoft.Json.Linq.JObject();
    }

    /// <summary>
    /// BaudRate, Parity and StopBits are nullable, so each stays null when a preset does not give
    /// it.
    /// </summary>
    public class SerialConnectionPresetContentContract {
        public string Path { get; set; }
        public SerialBaudRate? BaudRate { get; set; }
        public SerialParity? Parity { get; set; }
        public SerialStopBits? StopBits { get; set; }
    }
}
