using System;
using System.Threading.Tasks;
using Jaltelio.DST.Presentation.ViewModels.Forms;

namespace Jaltelio.DST.Presentation.ViewModels.Wizard
{
    /// <summary>
    /// Represents the base implementation of a page of a wizard; the wizard is the parent view model of its pages.
    /// </summary>
    /// <typeparam name="TWizardViewModel">The type of the wizard view model.</typeparam>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    public abstract class WizardPageViewModelBase<TWizardViewModel, TModel> : FormViewModelBase<TModel>, IWizardPageViewModel
        where TWizardViewModel : class, IWizardViewModel
        where TModel : class
    {
        #region Fields

        private object customHeaderContent;

        #endregion
        #region Properties

        public abstract string Title { get; }

        /// <summary>
        /// A localized caption; override it for pages whose next step is not a plain "Next".
        /// </summary>
        public virtual string NextCaption => this.Strings.Get("Next");

        /// <summary>
        /// Null when the parent is not a TWizardViewModel.
        /// </summary>
        public TWizardViewModel WizardViewModel => this.ParentViewModel as TWizardViewModel;

        public virtual bool CanMoveBack => true;
        /// <summary>
        /// Both follow HasErrors, so any validation error blocks Next and Finish.
        /// </summary>
        public virtual bool CanMoveNext => !this.HasErrors;
        public virtual bool CanFinish => !this.HasErrors;
        public virtual bool CanClose => true;

        public bool IsBackAvailable { get; set; } = true;
        public bool IsNextAvailable { get; set; } = true;
        public bool IsFinishAvailable { get; set; } = true;
        public bool IsCloseAvailable { get; set; } = true;

        public object CustomHeaderContent
        {
            get => this.customHeaderContent;
            set => this.SetPropertyBackingField(ref this.customHeaderContent, value);
        }

        #endregion
        #region Events

        public event EventHandler NavigationOptionsChanged;

        #endregion
        #region Methods

        public abstract Type GetNextPageViewModelType();

        public virtual Task<bool> CanCloseAsync() => Task.FromResult(true);

        /// <summary>
        /// Commands are re-evaluated when the page becomes the active one.
        /// </summary>
        public Task NotifyActivatedAsync()
        {
            this.Commands.NotifyAll();
            return Task.CompletedTask;
        }

        public Task NotifyInactivatedAsync() => Task.CompletedTask;

        /// <summary>
        /// The interface member only forwards to the protected override point.
        /// </summary>
        Task<bool> IWizardPageViewModel.OnNext() => this.OnNextAsync();

        /// <summary>
        /// Called when the wizard moves on from this page; false keeps the wizard on this page.
        /// </summary>
        protected virtual Task<bool> OnNextAsync() => Task.FromResult(true);

        protected void NotifyNavigationOptionsChanged()
        {
            this.NavigationOptionsChanged.Raise(this);
        }

        protected override void OnFormPropertyChanged(IFormPropertyViewModel formPropertyViewModel)
        {
            base.OnFormPropertyChanged(formPropertyViewModel);
            // Raised after the base handling, so the wizard re-reads CanMoveNext and CanFinish
            // whenever a form property changes.
            this.NotifyNavigationOptionsChanged();
        }

        #endregion
    }
}
