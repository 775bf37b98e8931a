/*
 * Maps PIM data log columns Timestamp, Task, Current, CurrentVariation and Temperature to value
 * positions 0 through 4.
 */
using System.Collections.Generic;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Connectivity.Pim {
    internal class PimDataLogRow : PimLogRow {
        /// <summary>
        /// This is static because the base constructor reads PropertyIndexes before this class's
        /// instance state is set up.
        /// </summary>
        private static readonly IDictionary<string, int> _propertyIndexes = new Dictionary<string, int>
        {
            { "Timestamp", 0 },
            { "Task", 1 },
            { "Current", 2 },
            { "CurrentVariation", 3 },
            { "Temperature", 4 }
        };

        protected override IDictionary<string, int> PropertyIndexes => _propertyIndexes;

        public PimDataLogRow(string[] values, LogColumn[] logColumns) : base(values, logColumns) { }
    }
}
