/*
 * Shared base for the alarm event log item types, whose logged content records the alarm element's
 * value, its code and its description.
 */
namespace Jaltelio.DST.Framework
{
    public abstract class AlarmEventLogItemTypeBase : EventLogItemTypeBase<AlarmEventLogItemTypeBase.Content>
    {
        public class Content : EventLogItem.ContentBase
        {
            public int ElementValue { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }
        }
    }
}
