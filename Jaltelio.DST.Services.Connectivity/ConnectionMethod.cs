/*
 * Describes how to reach a device; subclasses fix Type and add transport settings, and
 * Connection.ToContract copies these shared fields.
 */
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Services.Connectivity
{
    public abstract class ConnectionMethod
    {
        public abstract ConnectionMethodType Type { get; }

        public bool IsSimulated { get; set; }

        public string SimulatorName { get; set; }

        public string SerialNumber { get; set; }

        public ProtocolType Protocol { get; set; }

        public BusType BusType { get; set; }
    }
}
