/*
 * Versioned shape of a *.prf.json profile file read by ProfileServices; Profile copies its name,
 * display name, bus and protocol, converts Content according to the protocol, and builds elements
 * from DeviceElements.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Newtonsoft.Json.Linq;
    using Jaltelio.DST.Framework.Contracts;
    using Jaltelio.DST.Framework.Domain.Connectivity;
    using Jaltelio.DST.Versioning;

    [Contract(1, 0)]
    public class ProfileContract
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public BusType Bus { get; set; }

        public ProtocolType Protocol { get; set; }

        public JObject Content { get; set; }

        public ProfileDeviceElementContract[] DeviceElements { get; set; }

        public ConnectionPresetContract[] ConnectionPresets { get; set; }
    }
}
