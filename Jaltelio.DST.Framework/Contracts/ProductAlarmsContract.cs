/*
 * Declares a product's alarms along with their indicators, resetters and code tables. Each alarm
 * names an element and holds its table, indicator and resetter as plain strings, while each of
 * those items carries a Name.
 */
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Framework.Contracts
{
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class ProductAlarmsContract
    {
        public AlarmDefinitionContract[] Alarms { get; set; }
        public AlarmIndicatorContract[] Indicators { get; set; }
        public AlarmResetterContract[] Resetters { get; set; }
        public AlarmTableContract[] Tables { get; set; }
    }

    public class AlarmDefinitionContract
    {
        public string Name { get; set; }
        public string Element { get; set; }
        public string Table { get; set; }
        public string Indicator { get; set; }
        public string Resetter { get; set; }
    }

    public class AlarmIndicatorContract
    {
        public string Name { get; set; }
        public string Element { get; set; }
    }

    public class AlarmResetterContract
    {
        public string Name { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// A JToken, so it can hold either the string form or the object form that
        /// DeviceEventContract.FromJToken reads.
        /// </summary>
        public JToken Event { get; set; }
    }

    /// <summary>
    /// Carries its own versioning attribute, unlike the other alarm item classes.
    /// </summary>
    [Jaltelio.DST.Versioning.Contract(1, 0)]
    public class AlarmTableContract
    {
        public string Name { get; set; }
        public AlarmCodeContract[] Codes { get; set; }
    }

    public class AlarmCodeContract
    {
        public int Value { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public bool Ignore { get; set; }
    }
}
