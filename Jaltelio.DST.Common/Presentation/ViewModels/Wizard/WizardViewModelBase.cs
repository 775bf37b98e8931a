/*
 * Drives a multi-page wizard whose pages are view models created one at a time, each naming the
 * type of the page after it. Pages already passed are kept on a stack so Back can return to them.
 * OnReadyAsync builds the first page. Next asks the current page to accept, pushes it and builds
 * the following one; Back disposes the current page and pops the previous one. Button states come
 * from the current page, and any change on that page re-notifies every property and command.
 * Finish and Close both mark the wizard finished and raise Finished.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;

using Jaltelio.DST.Utilities;
using Jaltelio.DST.Commands;

namespace Jaltelio.DST.Presentation.ViewModels.Wizard
{
    public abstract class WizardViewModelBase<TModel> : ViewModelBase<TModel>, IWizardViewModel where TModel : class
    {
        #region Fields

        private readonly DelegateCommand backCommand;
        private readonly DelegateCommand nextCommand;
        private readonly DelegateCommand finishCommand;
        private readonly DelegateCommand closeCommand;

        private IWizardPageViewModel currentPageViewModel;
        /// <summary>
        /// Pages behind the current one, newest on top; they stay undisposed so Back reuses the
        /// same instances, and they are disposed with the wizard.
        /// </summary>
        private Stack<IWizardPageViewModel> prevPageViewModels = new Stack<IWizardPageViewModel>();

        #endregion
        #region Constructors

        protected WizardViewModelBase()
        {
            this.backCommand = this.Commands.CreateCommand("back", this.OnBack, this.OnCanBack);
            this.nextCommand = this.Commands.CreateAsyncCommand("next", this.OnNextAsync, this.OnCanNext);
            this.finishCommand = this.Commands.CreateCommand("finish", this.OnFinish, this.OnCanFinish);
            this.closeCommand = this.Commands.CreateCommand("close", this.OnClose, this.OnCanClose);
        }

        #endregion
        #region Properties

        public ICommand BackCommand => this.backCommand;
        public ICommand NextCommand => this.nextCommand;
        public ICommand FinishCommand => this.finishCommand;
        public ICommand CloseCommand => this.closeCommand;

        /// <summary>
        /// With no current page these report true, while the matching commands' can-execute checks
        /// report false.
        /// </summary>
        public bool IsBackAvailable => this.CurrentPageViewModel?.IsBackAvailable ?? true;
        public bool IsNextAvailable => this.CurrentPageViewModel?.IsNextAvailable ?? true;
        public bool IsFinishAvailable => this.CurrentPageViewModel?.IsFinishAvailable ?? true;
        public bool IsCloseAvailable => this.CurrentPageViewModel?.IsCloseAvailable ?? true;

        public bool IsFinished { get; private set; }

        #endregion
        #region Events

        public event EventHandler Finished;

        #endregion
        #region Methods

        public async Task<bool> CanCloseAsync()
        {
            // With no page there is nothing to object to closing.
            if (this.CurrentPageViewModel == null)
            {
                return true;
            }

            return await this.CurrentPageViewModel.CanCloseAsync();
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();
            // When no page exists yet, GetNextPageViewModel falls back to
            // GetFirstPageViewModelType.
            this.CurrentPageViewModel = this.GetNextPageViewModel(this.prevPageViewModels);
        }

        #endregion
        #region IWizardViewModel Implementation

        public IWizardPageViewModel CurrentPageViewModel
        {
            get => this.currentPageViewModel;
            set => this.SetPropertyBackingField(ref this.currentPageViewModel, value, this.OnCurrentPageViewModelChanged);
        }

        #endregion
        #region To Override

        protected abstract Type GetFirstPageViewModelType();

        #region IWizardViewModel Implementation

        /// <summary>
        /// Asks the current page for the next type, or uses the first-page type when there is none;
        /// a null type yields null. The stack argument is not used by this base implementation.
        /// </summary>
        protected virtual IWizardPageViewModel GetNextPageViewModel(IEnumerable<IWizardPageViewModel> prevPageViewModels)
        {
            var nextPageViewModelType = this.CurrentPageViewModel == null
                                      ? this.GetFirstPageViewModelType()
                                      : this.CurrentPageViewModel.GetNextPageViewModelType();

            if (nextPageViewModelType == null)
            {
                return null;
            }

            // The page is built for this wizard's Model by the factory for that type.
            return (IWizardPageViewModel) this.GetViewModelFactory(nextPageViewModelType).CreateViewModel(this.Model);
        }

        #endregion
        #region Base Class Event Handlers

        protected virtual void OnFinished()
        {
            // IsFinished is set before Finished is raised, so handlers already see it as true.
            this.IsFinished = true;
            this.Finished.Raise(this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            DisposeHelper.DisposeMany(this.prevPageViewModels);
            this.CurrentPageViewModel?.Dispose();
        }

        #endregion

        #endregion
        #region Helpers

        #region Command Handlers

        private void OnBack()
        {
            // The page being left is disposed because nothing returns to it; Pop needs a non-empty
            // stack, which OnCanBack checks.
            this.CurrentPageViewModel?.Dispose();
            this.CurrentPageViewModel = this.prevPageViewModels.Pop();
            this.NotifyAllPropertiesChanged();
            this.Commands.NotifyAll();
        }

        private async Task OnNextAsync()
        {
            // The page can refuse to move on by returning false; nothing is pushed or replaced
            // then.
            if (!await this.CurrentPageViewModel.OnNext())
            {
                return;
            }

            // CurrentPageViewModel still holds the old page during the next call, so that page's
            // GetNextPageViewModelType chooses what follows.
            this.prevPageViewModels.Push(this.CurrentPageViewModel);

            // A null result leaves no current page, while the previous page stays on the stack.
            this.CurrentPageViewModel = this.GetNextPageViewModel(this.prevPageViewModels);
            this.NotifyAllPropertiesChanged();
            this.Commands.NotifyAll();
        }

        private void OnFinish()
        {
            this.OnFinished();
        }

        private void OnClose()
        {
            this.OnFinished();
        }

        private bool OnCanBack()
        {
            // Back stays off on the first page even when that page allows moving back.
            if (this.prevPageViewModels.IsEmpty())
            {
                return false;
            }

            return this.CurrentPageViewModel?.CanMoveBack ?? false;
        }
        
        private bool OnCanClose()
        {
            return this.CurrentPageViewModel?.CanClose ?? false;
        }
        
        private bool OnCanNext()
        {
            return this.CurrentPageViewModel?.CanMoveNext ?? false;
        }
        
        private bool OnCanFinish()
        {
            return this.CurrentPageViewModel?.CanFinish ?? false;
        }

        #endregion

        private void OnCurrentPageViewModelChanged(IWizardPageViewModel oldPageViewModel, IWizardPageViewModel newPageViewModel)
        {
            // The old page is unhooked so its events stop refreshing this wizard.
            if (oldPageViewModel != null)
            {
                oldPageViewModel.NotifyInactivatedAsync();
                oldPageViewModel.PropertyChanged -= this.HandleCurrentPagePropertyChanged;
                oldPageViewModel.NavigationOptionsChanged -= this.HandleNavigationOptionsChanged;
            }

            if (newPageViewModel != null)
            {
                newPageViewModel.NotifyActivatedAsync();
                newPageViewModel.PropertyChanged += this.HandleCurrentPagePropertyChanged;
                newPageViewModel.NavigationOptionsChanged += this.HandleNavigationOptionsChanged;
            }

            // Availability and command states all come from the current page, so everything is
            // re-notified.
            this.NotifyAllPropertiesChanged();
            this.Commands.NotifyAll();
        }

        /// <summary>
        /// Any property change on the page, not only navigation-related ones, refreshes all wizard
        /// properties and commands.
        /// </summary>
        private void HandleCurrentPagePropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            this.NotifyAllPropertiesChanged();
            this.Commands.NotifyAll();
        }

        private void HandleNavigationOptionsChanged(Object sender, EventArgs e)
        {
            this.NotifyAllPropertiesChanged();
            this.Commands.NotifyAll();
        }

        #endregion
    }

    /// <summary>
    /// Non-generic variant with an object model.
    /// </summary>
    public abstract class WizardViewModelBase : WizardViewModelBase<object>
    {
    }
}
