/*
 * Contract for one wizard page. The Can flags and the Is...Available flags are separate sets for
 * back, next, finish and close, and NavigationOptionsChanged signals that they changed. The page
 * is notified when it is activated or inactivated, answers OnNext with a bool, and names its next
 * page by view model type.
 */
using System;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels.Wizard
{
	public interface IWizardPageViewModel : IViewModel
	{
		#region events

		event EventHandler NavigationOptionsChanged;

		#endregion events

		#region properties

		bool CanMoveBack { get; }
		bool CanMoveNext { get; }
		bool CanFinish { get; }
		bool CanClose { get; }

		bool IsBackAvailable { get; }
		bool IsNextAvailable { get; }
		bool IsFinishAvailable { get; }
		bool IsCloseAvailable { get; }

		#endregion properties

		#region methods

		Task NotifyActivatedAsync();
		Task NotifyInactivatedAsync();

		Task<bool> OnNext ();

		Type GetNextPageViewModelType();

		Task<bool> CanCloseAsync();

		#endregion methods
	}
}
