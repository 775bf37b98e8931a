/*
 * Initializes asynchronously and hands out dialog results through TryPopResult, a try-pattern
 * method with an out parameter.
 */
using System.Threading.Tasks;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Presentation.ViewServices.Automation
{
	public interface IDialogAutomationServices
	{
		#region methods

		Task InitializeAsync();

		bool TryPopResult(out DialogResult result);

		#endregion methods
	}
}
