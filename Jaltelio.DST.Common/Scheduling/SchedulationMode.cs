/*
 * Modes in which a scheduled callback can run.
 */
namespace Jaltelio.DST.Scheduling
{
	public enum SchedulationMode
	{
		Once,
		Repeated,
		ExecuteOnceAsync,
		HighPriority,
		Manual,
		Periodic,
		RunWhenIdle,
		Sequential,
		WaitForCompletion
	}
}
