/*
 * Maps PIM alarm log columns named Timestamp, Alarm and Status to positions 0, 1 and 2 of a row's
 * values. The base constructor uses this map to fill the row.
 */
using System.Collections.Generic;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Connectivity.Pim {
    internal class PimAlarmLogRow : PimLogRow {
        private static readonly IDictionary<string, int> _propertyIndexes = new Dictionary<string, int>
        {
            { "Timestamp", 0 },
            { "Alarm", 1 },
            { "Status", 2 }
        };

        protected override IDictionary<string, int> PropertyIndexes => _propertyIndexes;

        public PimAlarmLogRow(string[] values, LogColumn[] logColumns) : base(values, logColumns) { }
    }
}
