/*
 * Versioned record of a named device session, with a comment and its start and end times.
 */
using System;

namespace Jaltelio.DST.Framework.Contracts
{
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class DeviceSessionInfoContract
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
