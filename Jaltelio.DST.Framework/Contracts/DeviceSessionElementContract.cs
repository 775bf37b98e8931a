/*
 * One element's recorded history in a session as timestamped values; each Value is untyped and
 * keeps whatever the serializer produced.
 */
using System;

namespace Jaltelio.DST.Framework.Contracts {
    public class DeviceSessionElementContract {
        public string Name { get; set; }
        public DeviceElementHistoricalValueContract[] Values { get; set; }
    }

    public class DeviceElementHistoricalValueContract {
        public DateTime Timestamp { get; set; }
        public object Value { get; set; }
    }
}
