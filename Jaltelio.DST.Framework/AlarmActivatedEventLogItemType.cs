/*
 * Registers the event log item type for alarm activations as a transient IEventLogItemType export,
 * with the id "alarm-activated" and the caption string "AlarmActivated".
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Ioc;
    
    [Export(typeof(IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class AlarmActivatedEventLogItemType : AlarmEventLogItemTypeBase
    {
        public const string TypeId = "alarm-activated";

        protected override string CaptionStringId => "AlarmActivated";
        public override string Id => TypeId;
    }
}
