/*
 * Log severities, numbered from Error (0) to Verbose (4).
 */
namespace Jaltelio.DST.Logging
{
	public enum LogLevel
	{
		Error,
		Warning,
		Info,
		Debug,
		Verbose
	}
}
