/*
 * Holds default help dimensions, 240 wide and 80 high, as settings.
 */
using Jaltelio.DST.Settings;

namespace Jaltelio.DST
{
	public class HelpSettings : SettingsRoot< HelpSettings >
	{
		public double DefaultWidth { get; set; } = 240;
		public double DefaultHeight { get; set; } = 80;
	}
}
