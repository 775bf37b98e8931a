/*
 * Supplies the root settings object.
 */
namespace Jaltelio.DST.Settings
{
	public interface ISettingsProvider
	{
		#region methods

		SettingsRoot GetSettings();

		#endregion methods
	}
}
