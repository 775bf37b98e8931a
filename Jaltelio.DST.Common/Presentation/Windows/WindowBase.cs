/*
 * Hosts view models in WPF windows and acts for them as window, dialog and dispatcher services.
 * The injected scope resolves both the child window type named by the derived class and the dialog
 * window. File and folder dialogs remember the last directory per key in user app data. Message
 * boxes first take an answer queued by dialog automation. Each dialog runs through the window's
 * dispatcher, so the async methods can be awaited from other threads. Files dropped on the window
 * are passed to the view model in its data context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.Controls.CaptionButtons;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Presentation.ViewServices.Automation;

namespace Jaltelio.DST.Presentation.Windows
{
    /// <summary>
    /// The base of the application's windows: the view services (windows, dialogs, dispatcher) of the view models it shows.
    /// </summary>
    public abstract class WindowBase : Window, INotifyPropertyChanged, ILoggable, IWindowServices, IDialogServices, IDispatcherServices
    {
        #region Fields

        /// <summary>
        /// Required: child windows and dialog windows are both resolved from this scope.
        /// </summary>
        [Import(true)]
        private readonly ILifetimeScope scope;

        [Import(true)]
        private readonly IAppDataServices appDataServices;

        /// <summary>
        /// Optional and may be null; OpenChildWindow then titles the child with the raw id or this
        /// window's title.
        /// </summary>
        [Import(AllowDefault = true)]
        private readonly ILanguageServices languageServices;

        /// <summary>
        /// Optional; when null, every message box is shown to the user.
        /// </summary>
        [Import(AllowDefault = true)]
        private readonly IDialogAutomationServices dialogAutomationServices;

        #endregion
        #region Constructors

        protected WindowBase(CaptionType captionType, bool isChildWindow)
        {
            // Only the close-only caption fixes the size; every other caption type allows
            // resizing.
            this.ResizeMode = captionType == CaptionType.CloseOnly ? ResizeMode.NoResize : ResizeMode.CanResize;
            // Child windows stay out of the taskbar and open centred over their owner; top-level
            // windows are centred on the screen.
            this.ShowInTaskbar = !isChildWindow;
            this.WindowStartupLocation = isChildWindow ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            this.AllowDrop = true;

            // IsReady lets code that subscribes after loading see that Ready has already been
            // raised.
            this.Loaded += (sender, e) =>
            {
                this.IsReady = true;
                this.Ready?.Invoke(this, EventArgs.Empty);

                // Bindings to the window's own properties, set before it was shown, are read again.
                this.OnPropertyChanged(string.Empty);
            };
            // AllowDrop, set above, is needed for this event to fire at all.
            this.Drop += this.HandleDrop;
        }

        #endregion
        #region Properties

        public bool IsReady { get; private set; }

        protected IAppDataServices AppDataServices => this.appDataServices;

        #endregion
        #region Events

        public event EventHandler Ready;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region IWindowServices Implementation

        /// <summary>
        /// The window is resolved from the scope by the type the derived class returns, owned by
        /// this window and bound to the view model. It is shown modeless, so the method returns at
        /// once.
        /// </summary>
        public object OpenChildWindow(IViewModel viewModel, string titleStringId = null)
        {
            var window = (Window)this.scope.Resolve(this.GetChildWindowType());
            window.Owner = this;
            window.DataContext = viewModel;
            // The localized string for the id is used, else the id itself, else this window's
            // title; with no language services and a null id, the child shows the parent's title.
            window.Title = this.languageServices?.GetString(titleStringId) ?? titleStringId ?? this.Title;
            // Closing the window disposes the view model, so the caller must not use the view
            // model after the window closes.
            window.Closed += (sender, e) => viewModel.Dispose();
            window.Show();

            return window;
        }

        #endregion
        #region IDialogServices Implementation

        public Task<string> ShowSaveFileDialogAsync(string filter, string key, string initialDirectoryPath = null, string extension = null, string fileName = null)
        {
            // The dialog runs on the UI thread; the task gives the chosen path, or null when the
            // user cancels.
            return this.Dispatcher.InvokeAsync(() =>
            {
                var dialog = new Microsoft.Win32.SaveFileDialog { Filter = filter, DefaultExt = extension, FileName = fileName };
                return this.ShowFileDialog(dialog, key, initialDirectoryPath) ? dialog.FileName : null;
            }).Task;
        }

        public Task<IEnumerable<string>> ShowOpenFileDialogAsync(string filter, string key, bool allowMultipleFiles = false, string initialDirectoryPath = null, string extension = null)
        {
            return this.Dispatcher.InvokeAsync(() =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter, DefaultExt = extension, Multiselect = allowMultipleFiles };
                // FileNames holds each chosen file, or one when multiselect is off; the result is
                // null when cancelled.
                return this.ShowFileDialog(dialog, key, initialDirectoryPath) ? (IEnumerable<string>)dialog.FileNames : null;
            }).Task;
        }

        public Task<string> ShowFolderBrowserDialogAsync(string key, string initialDirectoryPath = null)
        {
            return this.Dispatcher.InvokeAsync(() =>
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The saved directory is used only when no initial path is given. Folder and
                    // file dialogs store under the same key, so a folder dialog and a file dialog
                    // with one key share their last directory.
                    dialog.SelectedPath = initialDirectoryPath ?? this.appDataServices.User.GetValue<string>($"{key}-directory", (string)null);
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return null;
                    }

                    // Saved only on OK, so cancelling keeps the previous directory.
                    this.appDataServices.User.SetValue($"{key}-directory", dialog.SelectedPath);
                    return dialog.SelectedPath;
                }
            }).Task;
        }

        public async Task<bool> ShowYesNoMessageBoxAsync(string title, string message, MessageBoxIcon icon)
        {
            return await this.ShowMessageBoxAsync(this, title, message, icon, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        public async Task<bool?> ShowYesNoCancelMessageBoxAsync(string title, string message, MessageBoxIcon icon)
        {
            var result = await this.ShowMessageBoxAsync(this, title, message, icon, MessageBoxButton.YesNoCancel);
            // Cancel maps to null, Yes to true and any other result to false.
            return result == MessageBoxResult.Cancel ? (bool?)null : result == MessageBoxResult.Yes;
        }

        public Task ShowOkMessageBoxAsync(string title, string message, MessageBoxIcon icon)
        {
            return this.ShowMessageBoxAsync(this, title, message, icon, MessageBoxButton.OK);
        }

        public Task ShowOkMessageBoxAsync(object owner, string title, string message, MessageBoxIcon icon)
        {
            // An owner that is null or not a Window falls back to this window in
            // ShowMessageBoxAsync.
            return this.ShowMessageBoxAsync(owner as Window, title, message, icon, MessageBoxButton.OK);
        }

        public async Task<bool> ShowOkCancelMessageBoxAsync(string title, string message, MessageBoxIcon icon)
        {
            return await this.ShowMessageBoxAsync(this, title, message, icon, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }

        public Task<SecureString> ShowEnterPasswordDialogAsync(string title)
        {
            return this.Dispatcher.InvokeAsync(() =>
            {
                // Pressing Enter or the default OK button sets DialogResult to true, which closes
                // the modal window; closing it any other way returns null.
                var passwordBox = new PasswordBox { Margin = new Thickness(10) };
                var okButton = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
                var panel = new StackPanel { Width = 300 };
                panel.Children.Add(passwordBox);
                panel.Children.Add(okButton);

                var window = new Window { Title = title, Owner = this, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false };
                okButton.Click += (sender, e) => window.DialogResult = true;
                // Focus goes to the password box once the window is loaded, so the user can type
                // at once.
                window.Loaded += (sender, e) => passwordBox.Focus();

                return window.ShowDialog() == true ? passwordBox.SecurePassword : null;
            }).Task;
        }

        public Task<bool> ShowDialogAsync(IDialogViewModel viewModel, string groupBoxTitle = null, bool hasCancelButton = true)
        {
            return this.Dispatcher.InvokeAsync(() =>
            {
                // A new dialog window is resolved for each call. Initialize must run before
                // ShowDialog, and only a true DialogResult counts as accepted.
                var dialogWindow = this.scope.Resolve<IDialogWindow>();
                dialogWindow.Initialize(this, viewModel, groupBoxTitle, hasCancelButton);
                dialogWindow.ShowDialog();

                return dialogWindow.DialogResult == true;
            }).Task;
        }

        #endregion
        #region IDispatcherServices Implementation

        public Task<TResult> InvokeAsync<TResult>(Func<TResult> operation)
        {
            return this.Dispatcher.InvokeAsync(operation).Task;
        }

        public Task InvokeAsync(Func<Task> operation)
        {
            // The dispatcher yields the task the operation returns; Unwrap makes the result finish
            // when that inner task does, not when the operation has merely started it.
            return this.Dispatcher.InvokeAsync(operation).Task.Unwrap();
        }

        public Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation)
        {
            return this.Dispatcher.InvokeAsync(operation).Task.Unwrap();
        }

        #endregion
        #region To Override

        /// <summary>
        /// Must name a Window type the scope can resolve, because OpenChildWindow casts to Window.
        /// </summary>
        protected abstract Type GetChildWindowType();

        #endregion
        #region Helpers

        protected void OnPropertyChanged(string propertyName)
        {
            // An empty name tells bindings that every property changed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // An answer queued by dialog automation is taken instead of asking the user.
        private Task<MessageBoxResult> ShowMessageBoxAsync(Window owner, string title, string message, MessageBoxIcon icon, MessageBoxButton buttons)
        {
            // Each queued answer serves one message box, oldest first, whatever its buttons. Its
            // name is parsed case-insensitively into a MessageBoxResult, so Ok becomes OK, and no
            // box is shown.
            if (this.dialogAutomationServices != null && this.dialogAutomationServices.TryPopResult(out var result))
            {
                this.LogInfo($"Message box \"{title}\" answered by automation: {result.Answer}.");
                return Task.FromResult((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), result.Answer.ToString(), true));
            }

            // The icon is cast by its numeric value to MessageBoxImage.
            return this.Dispatcher.InvokeAsync(() => MessageBox.Show(owner ?? this, message, title, buttons, (MessageBoxImage)icon)).Task;
        }

        private bool ShowFileDialog(Microsoft.Win32.FileDialog dialog, string key, string initialDirectoryPath)
        {
            // A null initial path falls back to the directory saved for the key; with nothing
            // saved, the dialog picks its own start.
            dialog.InitialDirectory = initialDirectoryPath ?? this.appDataServices.User.GetValue<string>($"{key}-directory", (string)null);
            if (dialog.ShowDialog(this) != true)
            {
                return false;
            }

            // The directory of FileName is saved; when several files are chosen, that is the first
            // file's directory.
            this.appDataServices.User.SetValue($"{key}-directory", Path.GetDirectoryName(dialog.FileName));
            return true;
        }

        private void HandleDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled, and only when the data context is a ViewModelBase;
            // other data is ignored.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] filePaths)
            {
                (this.DataContext as ViewModelBase)?.HandleDrop(filePaths);
            }
        }

        #endregion
    }
}
