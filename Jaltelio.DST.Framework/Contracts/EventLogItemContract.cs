/*
 * One event log entry: a type id, caption, time, comment and free-form JSON content, plus string
 * ids that tie it to a device, a session and a site.
 */
using Newtonsoft.Json.Linq;

using System;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    [ContractAttribute(1, 0)]
    public class EventLogItemContract : ModelContract {
        public string TypeId { get; set; }
        public string Caption { get; set; }
        public DateTime Timestamp { get; set; }
        public string Comment { get; set; }
        public JObject Content { get; set; }
        public string DeviceId { get; set; }
        public string SessionId { get; set; }
        public string SiteId { get; set; }
    }
}
