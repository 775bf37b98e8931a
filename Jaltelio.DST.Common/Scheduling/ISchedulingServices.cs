/*
 * Schedules a callback after a delay in a given mode, along with a function that reports whether
 * it was cancelled.
 */
using System;

namespace Jaltelio.DST.Scheduling
{
	public interface ISchedulingServices
	{
		#region methods

		void Schedule(TimeSpan delay, SchedulationMode mode, Action callback, Func<bool> isCancelled);

		#endregion methods
	}
}
