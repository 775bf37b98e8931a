/*
 * Workspace area view model with captions, an active flag, async activation, and async
 * deactivation that returns a bool and is told whether the area is being popped.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IWorkspaceAreaViewModel : IViewModel
	{
		#region properties

		string Caption { get; }
		string SubCaption { get; }

		bool IsActive { get; }
		bool ShouldDisposeWhenPopped { get; }

		#endregion properties

		#region methods

		Task SetActiveAsync();

		Task<bool> SetInactiveAsync(bool isPopped);

		#endregion methods
	}
}
