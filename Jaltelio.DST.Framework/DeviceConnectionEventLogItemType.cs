/*
 * Holds the details logged for a device connection attempt: the profile, whether a simulator was
 * used, the serial number, an error message, and either serial or TCP link settings. The
 * "device-connection" item type extends these details with the outcome of the attempt.
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Ioc;

    /// <summary>
    /// Shared by both the connection and the disconnection content types, so a field added here is
    /// logged for both events.
    /// </summary>
    public class DeviceConnectionContent : EventLogItem.ContentBase
    {
        /// <summary>
        /// Serial link settings; it sits beside TCP, and each can be left null when that kind of
        /// link is not in use.
        /// </summary>
        public class SerialContent
        {
            public string Path { get; set; }
            public SerialBaudRate BaudRate { get; set; }
            public SerialParity Parity { get; set; }
            public SerialStopBits StopBits { get; set; }
        }

        public class TCPContent
        {
            public int Port { get; set; }
            public string IPAddress { get; set; }
        }
        
        public string ProfileName { get; set; }
        public bool IsSimulated { get; set; }
        public string SimulatorName { get; set; }
        public string SerialNumber { get; set; }
        public string ErrorMessage { get; set; }
        public SerialContent Serial { get; set; }
        public TCPContent TCP { get; set; }
    }

    [Export(typeof(IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class DeviceConnectionEventLogItemType : EventLogItemTypeBase<DeviceConnectionEventLogItemType.Content>
    {
        public const string TypeId = "device-connection";

        protected override string CaptionStringId => "DeviceConnection";
        public override string Id => TypeId;

        /// <summary>
        /// Adds the outcome of the attempt; Failure is nullable so that a successful attempt can
        /// leave it unset.
        /// </summary>
        public class Content : DeviceConnectionContent
        {
            public bool IsSuccess { get; set; }
            public DeviceConnectionFailure? Failure { get; set; }
        }
    }
}
