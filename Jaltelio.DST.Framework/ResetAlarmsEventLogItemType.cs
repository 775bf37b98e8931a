/*
 * Defines the "reset-alarms" event log item type, whose content records who reset the alarms; it
 * is registered as a transient export.
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Ioc;
    
    [Export(typeof(IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class ResetAlarmsEventLogItemType : EventLogItemTypeBase<ResetAlarmsEventLogItemType.Content>
    {
        public const string TypeId = "reset-alarms";

        protected override string CaptionStringId => "ResetAlarms";
        public override string Id => TypeId;

        public class Content : EventLogItem.ContentBase
        {
            public string Resetter { get; set; }
        }
    }
}
