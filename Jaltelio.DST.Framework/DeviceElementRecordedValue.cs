/*
 * Pairs a device element value with the time it was recorded. Both are set once in the constructor
 * and never change.
 */
using System;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementRecordedValue
    {
        public DeviceElementRecordedValue(DateTime timestamp, object value)
        {
            Timestamp = timestamp;
            Value = value;
        }

        public DateTime Timestamp { get; }
        public object Value { get; }
    }
}
