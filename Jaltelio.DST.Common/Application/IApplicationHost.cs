/*
 * Lets the application ask its host for a forced, awaitable shutdown with a given exit code.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Application
{
	public interface IApplicationHost
	{
		#region methods

		Task ForceShutdown(int exitCode);

		#endregion methods
	}
}
