/*
 * Disposable source of loggers, each obtained for a named scope.
 */
using System;

namespace Jaltelio.DST.Logging
{
	public interface ILoggerProvider : IDisposable
	{
		#region methods

		ILogger GetLogger(string scope);

		#endregion methods
	}
}
