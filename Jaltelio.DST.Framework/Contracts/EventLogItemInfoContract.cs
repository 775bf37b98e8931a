/*
 * Lighter form of an event log entry, holding only its Id, type id and time.
 */
using System;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    [ContractAttribute(1, 0)]
    public class EventLogItemInfoContract : ModelContract {
        public string TypeId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
