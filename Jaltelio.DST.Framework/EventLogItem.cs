/*
 * Models one event log entry and its stored contract form. Create makes a new entry with a fresh
 * id. Load rebuilds an entry from an EventLogItemContract, looking up its type through the event
 * log services, and ToContract writes it back. The type object converts content in both
 * directions, and ContentBase flattens content objects into name-to-values maps by reflection.
 * EventLogItemTypeBase supplies the localized caption and JSON handling, and its generic form
 * fixes the class that content is read into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Utilities;
using System.Collections;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Framework
{
    [Jaltelio.DST.Ioc.Export()]
    public class EventLogItem
    {
        public string Id { get; private set; }
        public IEventLogItemType Type { get; private set; }

        private StringProxy captionProxy;
        /// <summary>
        /// Returns the proxy converted to string. ToContract stores the proxy's Id, not this text.
        /// </summary>
        public string Caption => captionProxy;

        public DateTime Timestamp { get; private set; }
        public string Comment { get; private set; }

        public IContent Content { get; private set; }

        public string DeviceId { get; private set; }
        public string SessionId { get; private set; }
        public string SiteId { get; private set; }

        /// <summary>
        /// Both services are readonly and never assigned here, so they must be injected before
        /// Create or Load runs.
        /// </summary>
        [Import(true)]
        private readonly IEventLogServices eventLogServices;
        [Import(true)]
        private readonly ILanguageServices languageServices;

        public void Create(IEventLogItemType type, string captionStringId, DateTime timestamp, string comment, IContent content, string deviceId, string sessionId, string siteId)
        {
            // Create always assigns a new id, while Load keeps the stored one, so a round-tripped
            // entry keeps its identity.
            Id = UniqueIdHelper.NewString();
            Type = type;
            captionProxy = languageServices.CreateProxy(captionStringId);
            Timestamp = timestamp;
            Comment = comment;
            Content = content;
            DeviceId = deviceId;
            SessionId = sessionId;
            SiteId = siteId;
        }

        public void Load(EventLogItemContract contract)
        {
            Id = contract.Id;
            // TypeId must resolve to a type, because the content conversion below calls into it.
            Type = eventLogServices.GetItemType(contract.TypeId);
            captionProxy = languageServices.CreateProxy(contract.Caption);
            Timestamp = contract.Timestamp;
            Comment = contract.Comment;
            Content = Type.ContentFromContract(contract.Content);
            DeviceId = contract.DeviceId;
            SessionId = contract.SessionId;
            SiteId = contract.SiteId;
        }

        public EventLogItemContract ToContract()
        {
            // Writes the caption's string id rather than its text, so Load can rebuild the proxy.
            // Content goes through the type's ContentToContract.
            return new EventLogItemContract
            {
                Id = Id,
                TypeId = Type.Id,
                Caption = captionProxy.Id,
                Timestamp = Timestamp,
                Comment = Comment,
                Content = Type.ContentToContract(Content),
                DeviceId = DeviceId,
                SessionId = SessionId,
                SiteId = SiteId
            };
        }

        /// <summary>
        /// Default content whose ToDictionary flattens the object's own public properties.
        /// Subclasses can override it.
        /// </summary>
        public class ContentBase : IContent
        {
            virtual public Dictionary<string, Queue<object>> ToDictionary()
            {
                return CreateDictionary(this);
            }

            /// <summary>
            /// Visits properties in name order and skips nulls. A simple value gives a one-item
            /// queue. A sequence gives one queue holding all its items, and an empty sequence is
            /// dropped. Any other object is flattened recursively under dotted keys, so a Device
            /// property whose Name is "A" yields the key "Device.Name" with "A".
            /// </summary>
            protected static Dictionary<string, Queue<object>> CreateDictionary(object source)
            {
                try
                {

                    // An exception is reduced to Message and StackTrace, with line feeds written
                    // as a literal \n and carriage returns removed, so each fits on one line.
                    var exception = source as Exception;
                    if (exception != null)
                        return new Dictionary<string, Queue<object>>
                        {
                            { "Message", new object[] { exception.Message }.ToQueue() },
                            { "StackTrace", new object[] { exception.StackTrace.Replace("\n", " \\n ").Replace("\r", "") }.ToQueue() },
                        };

                    var result = new Dictionary<string, Queue<object>>();
                    foreach (var propertyInfo in (from p in source.GetType().GetProperties() orderby p.Name select p).ToArray())
                    {
                        var buffer = new Queue<object>();
                        var value = propertyInfo.GetValue(source);
                        if (value != null)
                        {
                            if (IsSimpleValue(value))
                                buffer.Enqueue(value);
                            else
                            {
                                // Only sequences of reference-type elements match
                                // IEnumerable<object>. A List<int>, for example, is flattened
                                // through its properties instead.
                                var enumerable = value as IEnumerable<object>;
                                if (enumerable != null)
                                {
                                    foreach (var v in enumerable)
                                        buffer.Enqueue(v);
                                }
                                else
                                {
                                    foreach (var kvp in CreateDictionary(value))
                                        result.Add(propertyInfo.Name + "." + kvp.Key, kvp.Value);
                                }
                            }
                            if (buffer.Any())
                                result.Add(propertyInfo.Name, buffer);
                        }
                    }
                    return result;
                }
                catch (Exception)
                {
                    // Any failure while reading this object returns an empty map. In a nested
                    // call, the parent then gets no dotted keys for that property.
                    return new Dictionary<string, Queue<object>>();
                }
            }

            /// <summary>
            /// Strings, primitives, enums and DateTime count as simple. Null also returns true,
            /// though CreateDictionary filters nulls out first.
            /// </summary>
            protected static bool IsSimpleValue(object value)
            {
                if (value == null)
                    return true;
                if (value is string)
                    return true;
                var valueType = value.GetType();
                if (valueType.IsPrimitive || valueType.IsEnum || value is DateTime)
                    return true;
                return false;
            }
        }
        public interface IContent
        {
            Dictionary<string, Queue<object>> ToDictionary();
        }
    }

    public abstract class EventLogItemTypeBase : IEventLogItemType, ILoggable
    {
        [Import(true)]
        private readonly ILanguageServices languageServices;

        public abstract string Id { get; }

        /// <summary>
        /// Looks the caption up through the language services on every read.
        /// </summary>
        public string Caption => languageServices.GetString(CaptionStringId);
        protected abstract string CaptionStringId { get; }

        /// <summary>
        /// Returns null; descriptions are not translated.
        /// </summary>
        public virtual string Description => null;

        public virtual Newtonsoft.Json.Linq.JObject ContentToContract(object content)
        {
            return content.ToJObject();
        }

        /// <summary>
        /// Returns null when the contract is null, when no content type is declared, when
        /// deserialization gives null, or when the result is not IContent. Only the last case logs
        /// an error.
        /// </summary>
        public virtual EventLogItem.IContent ContentFromContract(Newtonsoft.Json.Linq.JObject contract)
        {
            if (contract == null)
                return null;

            var contentType = GetContentType();
            if (contentType == null)
                return null;

            var deserialized = contract.Deserialize(contentType);
            if (deserialized == null)
                return null;

            var content = deserialized as EventLogItem.IContent;
            if (content == null)
            {
                this.LogError($"Event log item content type: {contentType}, must impmenent interface IContent.");
                return null;
            }

            return content;
        }

        /// <summary>
        /// The base declares no content type, so ContentFromContract returns null unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual Type GetContentType()
        {
            return null;
        }
    }

    public abstract class EventLogItemTypeBase<TContent> : EventLogItemTypeBase where TContent : EventLogItem.IContent
    {
        /// <summary>
        /// The IContent constraint means content read into TContent passes the cast in
        /// ContentFromContract.
        /// </summary>
        protected override Type GetContentType() => typeof(TContent);
    }
}
