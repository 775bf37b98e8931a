/*
 * A named and commented device session with start and end times, versioned 1.0 and keyed by the
 * inherited Id.
 */
using System;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    [Contract(1,0)]
    public class DeviceSessionContract : ModelContract {
        public string Name { get; set; }
        public string Comment { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
