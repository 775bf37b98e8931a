/*
 * Filter criteria for event log lookups: an optional time window plus sets of type, device and
 * site ids. The sets can't be replaced, so callers add to them.
 */
using System;
using System.Collections.Generic;

namespace Jaltelio.DST.Framework
{
    public class EventLogQuery
    {
        public DateTime? MinTimestamp { get; set; }
        public DateTime? MaxTimestamp { get; set; }
        public HashSet<string> TypeIds { get; } = new HashSet<string>();
        public HashSet<string> DeviceIds { get; } = new HashSet<string>();
        public HashSet<string> SiteIds { get; } = new HashSet<string>();
    }
}
