/*
 * Serialized shape of an activity usage, which ActivityUsage.Load copies field by field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Framework.Contracts
{
    public class ActivityUsageContract 
    {
        public string Id { get; set; }
        public ActivityMode Mode { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Load does not read this; the caller resolves the definition and passes it in separately.
        /// </summary>
        public string ActivityId { get; set; }
        public JObject Parameters { get; set; }
        public double? ButtonWidth { get; set; }
        public double? ButtonHeight { get; set; }

        public bool RequiresConnection { get; set; }
        /// <summary>
        /// Ends up as ActivityUsage.EnabledAlerts.
        /// </summary>
        public Alert[] Alerts { get; set; }
        public bool UseAdapter { get; set; }
        public string AutomationToken { get; set; }
    }
}
