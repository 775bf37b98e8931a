/*
 * Defines the "device-disconnection" event log item type, which logs the usual connection details
 * together with the reason for the disconnect.
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Ioc;

    [Export(typeof(IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class DeviceDisconnectionEventLogItemType : EventLogItemTypeBase<DeviceDisconnectionEventLogItemType.Content>
    {
        public const string TypeId = "device-disconnection";

        protected override string CaptionStringId => "DeviceDisconnection";
        public override string Id => TypeId;

        public class Content : DeviceConnectionContent
        {
            public DeviceDisconnectionReason Reason { get; set; }
        }
    }
}
