/*
 * Named profile element whose JSON content the matching element class parses.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Newtonsoft.Json.Linq;

    public class ProfileDeviceElementContract
    {
        public string Name { get; set; }

        public JObject Content { get; set; }
    }
}
