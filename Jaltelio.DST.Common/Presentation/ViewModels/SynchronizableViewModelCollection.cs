/*
 * Keeps a list of child view models in step with an async model fetch. Only one SynchronizeAsync
 * runs at a time. Each run reuses an existing view model whose Model equals a fetched model and
 * creates the rest. Only when the resulting sequence differs does it swap the list and raise Reset
 * on the parent's UI thread, and then it disposes the view models that were dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
    /// <summary>
    /// Creates <see cref="SynchronizableViewModelCollection{TViewModel, TModel}"/>s whose view models are children of a view model.
    /// </summary>
    internal class SynchronizableViewModelCollectionFactory<TViewModel> : ISynchronizableViewModelCollectionFactory<TViewModel> where TViewModel : ViewModelBase
    {
        private readonly ViewModelBase parentViewModel;

        public SynchronizableViewModelCollectionFactory(ViewModelBase parentViewModel)
        {
            this.parentViewModel = parentViewModel;
        }

        public ISynchronizableViewModelCollection<TViewModel> CreateCollection<TModel>(Func<Task<IEnumerable<TModel>>> fetchingCollectionAsync, Func<TModel, Task<TViewModel>> createViewModelAsync = null)
        {
            // Without a creator, each model gets a TViewModel resolved as a child of the parent,
            // so the parent also disposes it when the parent is disposed.
            return new SynchronizableViewModelCollection<TViewModel, TModel>(
                this.parentViewModel,
                fetchingCollectionAsync,
                createViewModelAsync ?? (model => Task.FromResult((TViewModel)this.parentViewModel.CreateChildViewModel(typeof(TViewModel), model, null))));
        }
    }

    /// <summary>
    /// View models of the models that a fetch returns: on each synchronization the view models of kept models stay,
    /// new models get a view model and the view models of removed models are disposed.
    /// </summary>
    internal class SynchronizableViewModelCollection<TViewModel, TModel> : ISynchronizableViewModelCollection<TViewModel> where TViewModel : ViewModelBase
    {
        #region Fields

        private readonly ViewModelBase parentViewModel;
        private readonly Func<Task<IEnumerable<TModel>>> fetchingCollectionAsync;
        private readonly Func<TModel, Task<TViewModel>> createViewModelAsync;
        /// <summary>
        /// Lets only one synchronization run at a time, so overlapping calls queue instead of
        /// mixing their fetch and swap steps.
        /// </summary>
        private readonly SemaphoreSlim synchronizationLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Replaced as a whole on the UI thread and never edited in place, so an enumerator handed
        /// out earlier keeps a consistent list.
        /// </summary>
        private List<TViewModel> viewModels = new List<TViewModel>();

        #endregion
        #region Constructors

        public SynchronizableViewModelCollection(ViewModelBase parentViewModel, Func<Task<IEnumerable<TModel>>> fetchingCollectionAsync, Func<TModel, Task<TViewModel>> createViewModelAsync)
        {
            this.parentViewModel = parentViewModel;
            this.fetchingCollectionAsync = fetchingCollectionAsync;
            this.createViewModelAsync = createViewModelAsync;
        }

        #endregion
        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion
        #region Methods

        public async Task SynchronizeAsync()
        {
            await this.synchronizationLock.WaitAsync();
            try
            {
                var models = (await this.fetchingCollectionAsync()).OrEmpty().ToArray();
                var oldViewModels = this.viewModels;
                var newViewModels = new List<TViewModel>();

                foreach (var model in models)
                {
                    // The Contains check keeps one view model from being used twice. For models
                    // [A, A] with one old view model of A, that view model is reused for the first
                    // A and a new one is created for the second.
                    var viewModel = oldViewModels.FirstOrDefault(vm => Equals(vm.Model, model) && !newViewModels.Contains(vm))
                                    ?? await this.createViewModelAsync(model);

                    // A creator that returns null drops that model from the list.
                    if (viewModel != null)
                    {
                        newViewModels.Add(viewModel);
                    }
                }

                // The same view models in the same order mean no change, so no event is raised and
                // nothing is disposed.
                if (newViewModels.SequenceEqual(oldViewModels))
                {
                    return;
                }

                // The swap and the Reset event run together on the parent's UI thread, so bound
                // views read the new list when they handle the event.
                await this.parentViewModel.DispatchAsync(() =>
                {
                    this.viewModels = newViewModels;
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                });

                // Disposed only after the swap, and still under the lock, so a queued
                // synchronization cannot pick these view models up again.
                oldViewModels.Except(newViewModels).DisposeMany();
            }
            finally
            {
                this.synchronizationLock.Release();
            }
        }

        public IEnumerator<TViewModel> GetEnumerator() => this.viewModels.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        #endregion
    }
}
