/*
 * Holds one configured use of an activity. Load fills it from an ActivityUsageContract together
 * with an activity definition that the caller has already resolved. Caption and description are
 * wrapped in language proxies, while the other values are taken from the contract as they are.
 */
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Framework.Contracts;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Globalization;

namespace Jaltelio.DST.Framework.Activities
{
    [Jaltelio.DST.Ioc.Export()]
    public class ActivityUsage
    {
        public string Id { get; private set; }
        public ActivityMode Mode { get; private set; }

        private StringProxy captionProxy;
        public string Caption => captionProxy;

        private StringProxy descriptionProxy;
        public string Description => descriptionProxy;

        public JObject Parameters { get; private set; }

        public IActivityDefinition ActivityDefinition { get; private set; }

        public double? ButtonWidth { get; private set; }
        public double? ButtonHeight { get; private set; }

        public bool RequiresConnection { get; private set; }

        public bool UseAdapter { get; private set; }

        public Alert[] EnabledAlerts { get; private set; }

        public string AutomationToken { get; private set; }

        /// <summary>
        /// Example: definition Id "Valve" with token "Open" gives "Valve.Open", and a null token
        /// gives "Valve". Load must set ActivityDefinition before this is read.
        /// </summary>
        public string AutomationId => ActivityDefinition.Id + (AutomationToken != null ? "." + AutomationToken : "");

        /// <summary>
        /// Readonly and never assigned here, so Load depends on the container having injected it
        /// before it runs.
        /// </summary>
        [Import(true)]
        private readonly ILanguageServices languageServices;

        public void Load(ActivityUsageContract contract, IActivityDefinition activityDefinition)
        {
            Id = contract.Id;
            Mode = contract.Mode;
            captionProxy = languageServices.CreateProxy(contract.Caption);
            descriptionProxy = languageServices.CreateProxy(contract.Description);
            // Parameters and EnabledAlerts keep the contract's own instances, so a change made
            // through one shows in the other.
            Parameters = contract.Parameters;
            ActivityDefinition = activityDefinition;
            ButtonWidth = contract.ButtonWidth;
            ButtonHeight = contract.ButtonHeight;
            RequiresConnection = contract.RequiresConnection;
            EnabledAlerts = contract.Alerts;
            UseAdapter = contract.UseAdapter;
            AutomationToken = contract.AutomationToken;
        }
    }
}
