/*
 * Registers the event log item type for alarm inactivations as a transient IEventLogItemType
 * export, with the id "alarm-inactivated" and the caption string "AlarmInactivated".
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Ioc;
    
    [Export(typeof(IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class AlarmInactivatedEventLogItemType : AlarmEventLogItemTypeBase
    {
        public const string TypeId = "alarm-inactivated";

        protected override string CaptionStringId => "AlarmInactivated";
        public override string Id => TypeId;
    }
}
