/*
 * Defines the "configuration" event log item type, whose content lists changed elements with their
 * old and new values and flattens them into a name-keyed dictionary for display.
 */
namespace Jaltelio.DST.Framework
{
    using System.Collections.Generic;
    using System.Linq;
    using Jaltelio.DST.Ioc;
    
    [Export(typeof (IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class ConfigurationEventLogItemType : EventLogItemTypeBase<ConfigurationEventLogItemType.Content>
    {
        public const string TypeId = "configuration";

        protected override string CaptionStringId => "Configuration";
        public override string Id => TypeId;

        public class Content : EventLogItem.ContentBase
        {
            public Element[] Elements { get; set; }

            /// <summary>
            /// Gives each element a single formatted entry keyed by its Name, so two elements with
            /// the same Name make LINQ's ToDictionary throw; for example OldValue 5 and NewValue 10
            /// give "5 -&gt; 10", and a null value interpolates as an empty string, giving " -&gt;
            /// 10".
            /// </summary>
            public override Dictionary<string, Queue<object>> ToDictionary()
            {
                return this.Elements.ToDictionary(e => e.Name, e => new object[] { $"{e.OldValue} -> {e.NewValue}" }.ToQueue());
            }

            public class Element
            {
                public string Name { get; set; }
                public object OldValue { get; set; }
                public object NewValue { get; set; }
            }
        }
    }
}
