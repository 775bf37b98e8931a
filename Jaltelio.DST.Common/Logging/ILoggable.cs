namespace Jaltelio.DST.Logging
{
	/// <summary>
	/// Marks an object that writes to the log through the <c>LogXxx</c> extension methods.
	/// </summary>
	public interface ILoggable
	{
	}
}
