/*
 * Base for PIM log rows. Its constructor fills the LogItem indexer once per log column, taking the
 * value at the position that the subclass's PropertyIndexes gives for that column name.
 */
using System.Collections.Generic;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Connectivity.Pim {
    internal abstract class PimLogRow : LogItem {
        protected abstract IDictionary<string, int> PropertyIndexes { get; }

        public PimLogRow(string[] values, LogColumn[] logColumns) {
            foreach (var logColumn in logColumns) {
                // Names that are not in the map pass index -1 to GetAtOrDefault.
                string rowValue = values.GetAtOrDefault(PropertyIndexes.TryGetValue(logColumn.Name, out int propertyIndex) ? propertyIndex : -1);
                // Null or empty strings are stored without resolving. For example, "1.5" at
                // Current's position 2 goes through ResolveValue.
                this[logColumn.Name] = !rowValue.IsNullOrEmpty() ? logColumn.ResolveValue(rowValue) : rowValue;
            }
        }
    }
}
