/*
 * Two export formats for the event log: CSV or Log.
 */
namespace Jaltelio.DST.Framework {
    public enum EventLogExportFormat {
        CSV,
        Log
    }
}
