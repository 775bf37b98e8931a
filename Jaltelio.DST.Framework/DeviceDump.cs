/*
 * Read-only snapshot of a device dump: a typed key/value map whose keys are returned sorted and
 * whose lookups return a default value when a key is missing.
 */
namespace Jaltelio.DST.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Jaltelio.DST.Utilities;

    public class DeviceDump
    {
        private readonly Dictionary<object, object> content;

        public DeviceDump(DeviceDumpKeyType keyType, DeviceDumpValueType valueType, IDictionary<object, object> content)
        {
            this.KeyType = keyType;
            this.ValueType = valueType;
            this.content = content.ToDictionary();
        }

        public DeviceDumpKeyType KeyType { get; }
        public DeviceDumpValueType ValueType { get; }
        /// <summary>
        /// Sorted with the default comparer on every enumeration, so the keys must be mutually
        /// comparable; mixing key types that cannot be compared fails while sorting.
        /// </summary>
        public IEnumerable<object> Keys => this.content.Keys.OrderBy(k => k);
        public IEnumerable<object> Values => this.content.Values;

        [SuppressMessage("ReSharper", "CA1031")]
        public object GetValue(object key)
        {
            // A missing key gives the default value (null) instead of an exception.
            return this.content.GetValueOrDefault(key);
        }
    }
}
