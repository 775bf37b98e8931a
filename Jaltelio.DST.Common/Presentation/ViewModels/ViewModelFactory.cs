/*
 * Factories that a view model hands out so its code can create child view models. Both delegate to
 * the parent's CreateChildViewModel, which resolves the type from the container, gives it the
 * model and the parent, and records it as a child. The generic factory casts the result and wraps
 * the typed set-up callback. The non-generic factory creates one run-time type with no set-up.
 */
using System;

namespace Jaltelio.DST.Presentation.ViewModels
{
    /// <summary>
    /// Creates view models of one type as children of a view model.
    /// </summary>
    internal class ViewModelFactory<TViewModel> : IViewModelFactory<TViewModel> where TViewModel : class, IViewModel
    {
        #region Fields

        private readonly ViewModelBase parentViewModel;

        #endregion
        #region Constructors

        public ViewModelFactory(ViewModelBase parentViewModel)
        {
            this.parentViewModel = parentViewModel;
        }

        #endregion
        #region IViewModelFactory<TViewModel> Implementation

        /// <summary>
        /// The overloads without a model pass null, so the child starts with no model and no model
        /// subscription.
        /// </summary>
        public TViewModel CreateViewModel() => this.CreateViewModel(null, null);

        public TViewModel CreateViewModel(Action<TViewModel> setup) => this.CreateViewModel(null, setup);

        public TViewModel CreateViewModel(object model) => this.CreateViewModel(model, null);

        public TViewModel CreateViewModel(object model, Action<TViewModel> setup)
        {
            // A null set-up still becomes a wrapper that does nothing, so CreateChildViewModel
            // always gets a callback to invoke.
            return (TViewModel)this.parentViewModel.CreateChildViewModel(typeof(TViewModel), model, viewModel => setup?.Invoke((TViewModel)viewModel));
        }

        #endregion
    }

    /// <summary>
    /// Creates view models of a type known at run time as children of a view model.
    /// </summary>
    internal class ViewModelFactory : IViewModelFactory
    {
        #region Fields

        private readonly ViewModelBase parentViewModel;
        private readonly Type viewModelType;

        #endregion
        #region Constructors

        public ViewModelFactory(ViewModelBase parentViewModel, Type viewModelType)
        {
            this.parentViewModel = parentViewModel;
            this.viewModelType = viewModelType;
        }

        #endregion
        #region IViewModelFactory Implementation

        public IViewModel CreateViewModel(object model)
        {
            return this.parentViewModel.CreateChildViewModel(this.viewModelType, model, null);
        }

        #endregion
    }
}
