/*
 * Describes one operation call by name with optional JSON parameters, and reads it from either a
 * bare name string or a full object.
 */
using Newtonsoft.Json.Linq;

using System;

namespace Jaltelio.DST.Framework.Contracts {
    public class DeviceSequenceOperationInvocationContract {
        public string Name { get; set; }
        public JObject Parameters { get; set; }
        public bool Required { get; set; } = true;

        /// <summary>
        /// A string token such as "reset" gives Name "reset", null Parameters and Required true.
        /// Any other token is deserialized whole, and Required stays true unless the JSON sets it.
        /// </summary>
        public static DeviceSequenceOperationInvocationContract FromJToken(JToken token) {
            if (token.Type == JTokenType.String) {
                return new DeviceSequenceOperationInvocationContract() { Name = token.ToObject<String>() };
            }
            return token.ToObject<DeviceSequenceOperationInvocationContract>();
        }
    }
}
