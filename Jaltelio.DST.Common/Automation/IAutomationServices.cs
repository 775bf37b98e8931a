/*
 * Contract for automation contexts addressed by path: it is initialized asynchronously, and
 * contexts can be defined, listed by path or looked up.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Automation
{
	public interface IAutomationServices
	{
		#region methods

		Task InitializeAsync();

		AutomationContext DefineContext(string path);

		string [] GetContextPaths();

		AutomationContext GetContext(string path);

		#endregion methods
	}
}
