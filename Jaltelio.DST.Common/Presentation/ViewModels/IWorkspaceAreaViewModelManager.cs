/*
 * Manages workspace areas as a stack: push one, pop the top with a force flag and get a bool back,
 * or pop until a given area is reached.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IWorkspaceAreaViewModelManager
	{
		#region methods

		Task PushWorkspaceAreaViewModelAsync(IWorkspaceAreaViewModel workspaceAreaViewModel);

		Task<bool> PopWorkspaceAreaViewModelAsync(bool force);

		Task PopUntilWorkspaceAreaViewModelAsync(IWorkspaceAreaViewModel workspaceAreaViewModel);

		#endregion methods
	}
}
