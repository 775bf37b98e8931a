/*
 * A workspace area menu item that offers a single Update operation.
 */
namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IWorkspaceAreaMenuItemViewModel
	{
		#region methods

		void Update();

		#endregion methods
	}
}
