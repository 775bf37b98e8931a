using System;
using System.Threading.Tasks;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Presentation.ViewModels.Forms;

namespace Jaltelio.DST.Presentation.ViewModels.Dialog
{
    /// <summary>
    /// Represents the base implementation of <see cref="IDialogViewModel"/>.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    /// <seealso cref="FormViewModelBase{TModel}" />
    /// <seealso cref="IDialogViewModel" />
    public abstract class DialogViewModelBase<TModel> : FormViewModelBase<TModel>, IDialogViewModel where TModel : class
    {
        private readonly DelegateCommand okCommand;
        private readonly DelegateCommand cancelCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModelBase"/> class.
        /// </summary>
        protected DialogViewModelBase()
        {
            // Method groups of virtual methods bind to the overrides, so derived OnOk or OnCanOk
            // take effect although the commands are built in the base constructor.
            okCommand = Commands.CreateCommand("ok", OnOk, OnCanOk);
            cancelCommand = Commands.CreateCommand("cancel", OnCancel, OnCanCancel);
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Gets a value indicating whether the dialog has buttons.
        /// </summary>
        public virtual bool HasButtons => true;

        /// <summary>
        /// Gets the ok command.
        /// </summary>
        public ICommand OkCommand => okCommand;

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand => cancelCommand;

        /// <summary>
        /// Gets a value indicating whether this dialog is part of a wizard.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this dialog is part of a wizard; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsWizard => false;

        /// <summary>
        /// Occurs when closing the dialog is requested.
        /// </summary>
        public event EventHandler<RequestCloseDialogEventArgs> RequestClose;

        /// <summary>
        /// Checks whether the dialog can be closed.
        /// </summary>
        /// <returns>True if the dialog can be closed, false otherwise.</returns>
        public virtual async Task<bool> CanCloseAsync() => true;

        /// <summary>
        /// Notifies that <see cref="OkCommand"/> can be executed has changed.
        /// </summary>
        protected void NotifyCanOkChanged()
        {
            // Goes through InvokeOnUIThreadAsync without awaiting it, so the caller does not wait
            // for the notification.
            InvokeOnUIThreadAsync(() => okCommand.NotifyCanExecuteChanged());
        }

        /// <summary>
        /// Notifies that <see cref="CancelCommand"/> can be executed has changed.
        /// </summary>
        protected void NotifyCanCancelChanged()
        {
            InvokeOnUIThreadAsync(() => cancelCommand.NotifyCanExecuteChanged());
        }

        /// <summary>
        /// Executes the ok command.
        /// </summary>
        protected virtual void OnOk()
        {
            // OK closes with true; an override that skips the base call keeps the dialog open.
            RaiseClose(true);
        }

        /// <summary>
        /// Checks whether the ok command can be executed.
        /// </summary>
        /// <returns>True if the ok command can be executed; false otherwise.</returns>
        protected virtual bool OnCanOk()
        {
            // OK stays disabled while HasErrors is true.
            return !HasErrors;
        }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        protected virtual void OnCancel()
        {
            // Cancel closes with false.
            RaiseClose(false);
        }

        /// <summary>
        /// Checks whether the cancel command can be executed.
        /// </summary>
        /// <returns>True if the cancel command can be executed; false otherwise.</returns>
        protected virtual bool OnCanCancel() => true;

        /// <summary>
        /// Called when the value of a form property changed.
        /// </summary>
        /// <param name="formPropertyViewModel">Form property view model.</param>
        protected override void OnFormPropertyChanged(IFormPropertyViewModel formPropertyViewModel)
        {
            // Base handling runs first, then Commands.NotifyAll, so the command states follow each
            // form property change without an explicit NotifyCanOkChanged.
            base.OnFormPropertyChanged(formPropertyViewModel);
            Commands.NotifyAll();
        }

        /// <summary>
        /// Raises for close events.
        /// </summary>
        /// <param name="result">Result.</param>
        protected void RaiseClose(bool result)
        {
            // RaiseClose does not consult CanCloseAsync; a handler of RequestClose can.
            RequestClose.Raise(this, new RequestCloseDialogEventArgs(result));
        }
    }
    
    /// <summary>
    /// Represents the base implementation of <see cref="IDialogViewModel"/>.
    /// </summary>
    /// <seealso cref="DialogViewModelBase{TModel}" />
    public abstract class DialogViewModelBase : DialogViewModelBase<object>
    {   
    }
}
