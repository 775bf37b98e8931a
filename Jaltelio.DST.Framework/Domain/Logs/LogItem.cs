/*
 * Dynamic property bag for log rows. Member access such as item.Name and string indexing such as
 * item["Name"] read and write one shared dictionary.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace Jaltelio.DST.Framework.Domain.Logs
{
    public abstract class LogItem : DynamicObject
    {
        /// <summary>
        /// Keys are case-sensitive under the default string comparer.
        /// </summary>
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        protected LogItem()
        { }

        public object this[string key]
        {
            // A missing key reads as null through this indexer. A missing member read through
            // dynamic access returns false instead, and the dynamic call fails.
            get => TryGetIndex(null, new object[] { key }, out var result) ? result : null;
            set => TrySetIndex(null, new object[] { key }, value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _properties.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _properties[binder.Name] = value;
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // Only a single string index is handled here; any other index form goes to
            // DynamicObject, which reports failure.
            if (indexes.Length == 1 && indexes[0] is string s)
                return _properties.TryGetValue(s, out result);

            return base.TryGetIndex(binder, indexes, out result);
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            if (indexes.Length == 1 && indexes[0] is string s)
            {
                _properties[s] = value;
                return true;
            }

            return base.TrySetIndex(binder, indexes, value);
        }
    }
}
