/*
 * Holds the enable switch and the URLs the automation web server listens on.
 */
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Automation
{
	public class AutomationSettings : SettingsRoot<AutomationSettings>
	{
		public bool IsEnabled { get; set; }

		public string[] Urls { get; set; }
	}
}
