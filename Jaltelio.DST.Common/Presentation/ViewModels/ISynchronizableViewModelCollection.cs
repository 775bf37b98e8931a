/*
 * Enumerable view model collection that raises collection change notifications and is synchronized
 * asynchronously through SynchronizeAsync.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface ISynchronizableViewModelCollection<out TViewModel> : IEnumerable<TViewModel>, INotifyCollectionChanged where TViewModel : ViewModelBase
	{
		#region methods

		Task SynchronizeAsync();

		#endregion methods
	}
}
