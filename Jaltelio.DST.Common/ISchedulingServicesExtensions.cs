/*
 * Turns one-shot scheduled callbacks into awaitable tasks. A TaskCompletionSource receives the
 * callback's result or exception, and an optional predicate can mark the task cancelled. Overloads
 * without a delay use TimeSpan.Zero, and the non-generic ones return null as their result.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Scheduling;

public static class ISchedulingServicesExtensions
{
	public static Task< TResult > InvokeAsync< TResult >( this ISchedulingServices self, TimeSpan delay, Func< Task< TResult > > callback, Func< bool > isCancelled = null )
	{
		// Without a predicate, the task is never cancelled through this path.
		if ( isCancelled == null )
			isCancelled = () => false;

		var cs = new TaskCompletionSource< TResult >();
		// The last argument yields true only when isCancelled reports true and the task was not
		// already completed. In that case the returned task is cancelled as a side effect.
		self.Schedule
		(
			delay,
			SchedulationMode.Once,
			async () =>
			{
				try
				{
					cs.SetResult( await callback() );
				}
				catch ( Exception e )
				{
					cs.SetException( e );
				}
			},
			() => isCancelled() && cs.TrySetCanceled()
		);
		return cs.Task;
	}

	public static Task InvokeAsync( this ISchedulingServices self, TimeSpan delay, Func< Task > callback, Func< bool > isCancelled = null )
	{
		return self.InvokeAsync< object >( delay, async () =>
		{
			await callback();
			return null;
		}, isCancelled );
	}

	public static Task< TResult > InvokeAsync< TResult >( this ISchedulingServices self, Func< Task< TResult > > callback, Func< bool > isCancelled = null )
	{
		return self.InvokeAsync( TimeSpan.Zero, callback, isCancelled );
	}

	public static Task InvokeAsync( this ISchedulingServices self, Func< Task > callback, Func< bool > isCancelled = null )
	{
		return self.InvokeAsync( TimeSpan.Zero, callback, isCancelled );
	}
}
