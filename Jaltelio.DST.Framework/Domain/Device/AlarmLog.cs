/*
 * Formats one alarm log entry as fixed-width text with a matching header, converting its XML
 * duration time into hours, minutes and seconds. SmartFlsLog adds nothing of its own.
 */
using System.Xml;

namespace Jaltelio.DST.Framework.Domain.Device
{
    public class AlarmLog
    {
        /// <summary>
        /// Left-aligned columns 20, 15, 15 and 15 characters wide, filled in Header order.
        /// </summary>
        private static readonly string _format = "{0,-20}{1,-15}{2,-15}{3,-15}";

        public static string Header = string.Format(_format, "time", "id", "prio", "name");

        public string Time { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Prio { get; set; }
        public string ConvertedTime => FormatTime(Time);

        protected static string FormatTime(string time)
        {
            // Time must be an XML duration. Example: "P1DT2H5M3S" has TotalHours 26.08, which
            // gives "26:05:03", so days fold into hours.
            var span = XmlConvert.ToTimeSpan(time);
            return $"{(int)span.TotalHours:D2}:{span.Minutes:D2}:{span.Seconds:D2}";
        }
        public override string ToString()
        {
            return string.Format(_format, ConvertedTime, Id, Prio, Name);
        }
    }

    public class SmartFlsLog : AlarmLog
    {
    }
}
