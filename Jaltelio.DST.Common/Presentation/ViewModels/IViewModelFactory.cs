/*
 * The non-generic factory makes an IViewModel from a model. The generic one returns the typed view
 * model and can take a model, a set-up callback, both or neither.
 */
using System;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IViewModelFactory
	{
		#region methods

		IViewModel CreateViewModel(object model);

		#endregion methods
	}

	public interface IViewModelFactory<TViewModel> where TViewModel : class, IViewModel
	{
		#region methods

		TViewModel CreateViewModel();

		TViewModel CreateViewModel(Action<TViewModel> setup);

		TViewModel CreateViewModel(object model);

		TViewModel CreateViewModel(object model, Action<TViewModel> setup);

		#endregion methods
	}
}
