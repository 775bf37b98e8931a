/*
 * Turns a millisecond count into formatted date text, counted from a base date.
 */
using System;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Framework.Domain.Logs
{
    public class LogColumnTimestamp : LogColumn
    {
        private static readonly DateTime DefaultBaseLine = new DateTime(1970, 1, 1);

        public DateTime BaseLine { get; set; }
        public string Format { get; set; }

        public LogColumnTimestamp(string name, DateTime? baseLine, string format) : base(name, LogColumnType.Timestamp)
        {
            BaseLine = baseLine ?? DefaultBaseLine;
            Format = format;
        }

        public override object ResolveValue(object value) 
        {
            // Example: 90000 with the default 1970-01-01 base gives 1970-01-01 00:01:30, which is
            // then formatted with Format. A value that won't convert yields an empty string.
            if (!ConversionHelper.TryConvert(out double millis, value))
                return string.Empty;

            return BaseLine.AddMilliseconds(millis).ToString(Format);
        }
    }
}
