/*
 * Base view model contract: it is disposable, raises property changes and provides view services.
 * It links to its model, its parent and its children, and IsReadyAsync is a task that callers can
 * await.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Jaltelio.DST.Presentation.ViewServices;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IViewModel : IDisposable, INotifyPropertyChanged, IViewServicesProvider
	{
		#region properties

		object Model { get; }
		IViewModel ParentViewModel { get; }
		IEnumerable<IViewModel> ChildViewModels { get; }

		Task IsReadyAsync { get; }

		#endregion properties
	}

	public interface IViewModel<out TModel> : IViewModel
	{
		#region properties

		/// <summary>
		/// Hides the untyped Model; callers that hold only IViewModel still see the object-typed
		/// member.
		/// </summary>
		new TModel Model { get; }

		#endregion properties
	}
}
