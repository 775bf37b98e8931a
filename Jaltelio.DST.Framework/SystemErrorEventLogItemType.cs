/*
 * Defines the "system-error" event log item type, exported with a transient lifestyle. Its content
 * adds an exception and a JSON metadata object to the base content, and its caption uses the
 * "SystemError" string id.
 */
namespace Jaltelio.DST.Framework
{
    using System;
    using Jaltelio.DST.Ioc;
    using Newtonsoft.Json.Linq;

    [Export(typeof(IEventLogItemType), LifeStyle = ComponentLifeStyle.Transient)]
    public class SystemErrorEventLogItemType : EventLogItemTypeBase<SystemErrorEventLogItemType.Content>
    {
        public const string TypeId = "system-error";

        protected override string CaptionStringId => "SystemError";
        public override string Id => TypeId;

        public class Content : EventLogItem.ContentBase
        {
            public Exception Exception { get; set; }
            public JObject Metadata { get; set; }
        }
    }
}
