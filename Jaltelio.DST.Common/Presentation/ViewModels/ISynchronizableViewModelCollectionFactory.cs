/*
 * Makes a synchronizable view model collection from an async model fetch, plus an optional async
 * creator that turns a model into a view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface ISynchronizableViewModelCollectionFactory<TViewModel> where TViewModel : ViewModelBase
	{
		#region methods

		ISynchronizableViewModelCollection<TViewModel> CreateCollection<TModel>(Func<Task<IEnumerable<TModel>>> fetchingCollectionAsync, Func<TModel, Task<TViewModel>> createViewModelAsync = null);

		#endregion methods
	}
}
