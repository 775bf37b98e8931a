/*
 * Runs operations through a dispatcher and returns tasks, with overloads for synchronous results,
 * asynchronous work and asynchronous results.
 */
using System;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewServices
{
	public interface IDispatcherServices
	{
		#region methods

		Task<TResult> InvokeAsync<TResult>(Func<TResult> operation);
		Task InvokeAsync(Func<Task> operation);
		Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation);

		#endregion methods
	}
}
