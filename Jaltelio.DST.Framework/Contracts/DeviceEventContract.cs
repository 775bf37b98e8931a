/*
 * Names a device event and its target. FromJToken reads it from JSON either as a bare string or as
 * a full object.
 */
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Framework.Contracts
{
    public class DeviceEventContract
    {
        public DeviceEventTarget Target { get; set; }
        public string Event { get; set; }

        /// <summary>
        /// A string token such as "reset" sets only Event and leaves Target at its default. Any
        /// other token is deserialized as the whole contract.
        /// </summary>
        public static DeviceEventContract FromJToken(JToken token)
        {
            if (token.Type == JTokenType.String)
                return new DeviceEventContract { Event = token.ToObject<string>() };

            return token.ToObject<DeviceEventContract>();
        }
    }
}
