/*
 * Severity levels for settings validation, numbered from Info (0) to Error (2).
 */
namespace Jaltelio.DST.Settings.Validation
{
	public enum SettingsValidationLevel
	{
		Info,
		Warning,
		Error
	}
}
