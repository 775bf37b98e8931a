/*
 * Dialog view model with OK and Cancel commands and a RequestClose event. Here ICommand resolves
 * to the named, disposable Jaltelio command, not the WPF interface.
 */
using System;
using Jaltelio.DST.Commands;

namespace Jaltelio.DST.Presentation.ViewModels.Dialog
{
	public interface IDialogViewModel : IViewModel
	{
		#region events

		event EventHandler<RequestCloseDialogEventArgs> RequestClose;

		#endregion events

		#region properties

		ICommand OkCommand { get; }
		ICommand CancelCommand { get; }

		#endregion properties
	}
}
