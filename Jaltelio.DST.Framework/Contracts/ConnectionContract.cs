/*
 * Describes how to reach a device: a profile name plus a method giving its type, simulation flag,
 * serial number, protocol and bus, along with the settings for a serial or TCP link.
 */
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Framework.Contracts
{
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class ConnectionContract
    {
        public string ProfileName { get; set; }
        public ConnectionMethodContract Method { get; set; }
    }

    public class ConnectionMethodContract
    {
        public ConnectionMethodType Type { get; set; }

        public bool IsSimulated { get; set; }
        public string SimulatorName { get; set; }
        public string SerialNumber { get; set; }
        public ProtocolType Protocol { get; set; }
        public BusType BusType { get; set; }

        /// <summary>
        /// Serial and Tcp sit side by side, and nothing in these classes ties either of them to
        /// Type, so both can be set or both null.
        /// </summary>
        public SerialConnectionMethodContract Serial { get; set; }

        public TcpConnectionMethodContract Tcp { get; set; }
    }

    public class SerialConnectionMethodContract
    {
        public string Path { get; set; }
        public SerialBaudRate BaudRate { get; set; }
        public SerialParity Parity { get; set; }
        public SerialStopBits StopBits { get; set; }
    }

    public class TcpConnectionMethodContract
    {
        public int Port { get; set; }
        public string IPAddress { get; set; }
    }
}
