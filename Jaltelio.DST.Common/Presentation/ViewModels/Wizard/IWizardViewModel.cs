/*
 * Wizard contract with back, next, finish and close commands, matching availability flags and a
 * Finished event. The provider interface hands out the wizard view model. ICommand here resolves
 * to the Jaltelio command type.
 */
using System;
using Jaltelio.DST.Commands;

namespace Jaltelio.DST.Presentation.ViewModels.Wizard
{
	public interface IWizardViewModel : IViewModel
	{
		#region events

		event EventHandler Finished;

		#endregion events

		#region properties

		ICommand BackCommand { get; }
		ICommand NextCommand { get; }
		ICommand FinishCommand { get; }
		ICommand CloseCommand { get; }

		bool IsBackAvailable { get; }
		bool IsNextAvailable { get; }
		bool IsFinishAvailable { get; }
		bool IsCloseAvailable { get; }

		#endregion properties
	}

	public interface IWizardViewModelProvider
	{
		#region methods

		IWizardViewModel GetWizardViewModel();

		#endregion methods
	}
}
