/*
 * Modal dialog that hosts a dialog view model. Initialize must run before ShowDialog: it sets the
 * owner, title, cancel flag and DataContext, hooks the view model's close request, and adds a
 * Loaded handler. That handler hides the window off-screen, fixes its minimum size, moves focus
 * and centers the window on its owner. When the view model is, or provides, a wizard, wizard
 * property changes re-raise the button visibility properties. The window closes when the view
 * model raises RequestClose, which sets DialogResult.
 */
namespace Jaltelio.DST.Presentation.Windows
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Ioc;
    using ViewModels.Dialog;
    using ViewModels.Wizard;
    using Logging;
    using DST.Presentation.Controls.CaptionButtons;

    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    [Export(typeof(IDialogWindow))]
    public partial class DialogWindow : ChildWindowBase, IDialogWindow
    {
        #region Fields

        /// <summary>
        /// Set by Initialize; it is also the source from which WizardViewModel is derived.
        /// </summary>
        private IDialogViewModel viewModel;

        #endregion

        #region Constructors

        public DialogWindow() : base(CaptionType.CloseOnly)
        {
            this.InitializeComponent();
        }
        #endregion
        #region Overriden methods

        protected override Type GetChildWindowType()
        {
            // Reports ChildWindow rather than DialogWindow as the child window type.
            return typeof(ChildWindow);
        }

        #endregion
        #region IDialogWindow implementation

        public void Initialize(Window owner, IDialogViewModel viewModel, string groupBoxTitle, bool hasCancelButton)
        {
            this.viewModel = viewModel;
            this.Owner = owner;
            this.GroupBoxTitle = groupBoxTitle;
            this.HasCancelButton = hasCancelButton;

            this.DataContext = this.viewModel;
            // OnViewModelRequestClose unsubscribes itself, so a dialog reacts to only one close
            // request.
            this.viewModel.RequestClose += OnViewModelRequestClose;

            // SizeChanged is hooked only at the end of this handler, so size changes during the
            // first sizing do not trigger recentering.
            this.Loaded += async (sender, e) =>
            {
                // Hide window before we find appriopiate size.
                this.Top = -10000;
                // Wait a bit after display so ActualHeight and Width parameters are properly set.
                await Task.Delay(100);

                // Set initial window size in case of changes after SizeChanged event.
                this.MinWidth = this.Width;
                this.MinHeight = this.Height;

                await Task.Delay(150);

                // Moves keyboard focus to the next focusable element, which is the first control
                // when nothing has focus yet.
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                this.MoveToCenterOfParent();

                SizeChanged += HandleSizeChanged;
            };

            // WizardViewModel is evaluated once here, so only the wizard present at Initialize is
            // watched.
            if (WizardViewModel != null)
            {
                WizardViewModel.PropertyChanged += HandleWizardViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// This handler recenters only dialogs whose ResizeMode is NoResize, so resizable dialogs
        /// keep their position. The 50 ms wait lets layout settle before the new ActualWidth and
        /// ActualHeight are read.
        /// </summary>
        private async void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ResizeMode != ResizeMode.NoResize)
            {
                return;
            }

            await Task.Delay(50);

            MoveToCenterOfParent();
        }

        private void HandleWizardViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every wizard property change re-raises all five button flags, whichever property
            // changed.
            this.OnPropertyChanged(nameof(this.HasCloseButton));
            this.OnPropertyChanged(nameof(this.HasOkButton));
            this.OnPropertyChanged(nameof(this.HasBackButton));
            this.OnPropertyChanged(nameof(this.HasNextButton));
            this.OnPropertyChanged(nameof(this.HasFinishButton));
        }

        public String GroupBoxTitle { get; private set; }
        public Boolean HasCancelButton { get; set; }
        public Boolean HasCloseButton
        {
            get { return this.WizardViewModel?.IsCloseAvailable ?? false; }
        }
        /// <summary>
        /// OK appears only for plain dialogs; a wizard instead shows its own Back, Next, Finish and
        /// Close buttons.
        /// </summary>
        public Boolean HasOkButton
        {
            get { return this.WizardViewModel == null; }
        }
        public Boolean HasBackButton
        {
            get { return this.WizardViewModel?.IsBackAvailable ?? false; }
        }
        public Boolean HasNextButton
        {
            get { return this.WizardViewModel?.IsNextAvailable ?? false; }
        }
        public Boolean HasFinishButton
        {
            get { return this.WizardViewModel?.IsFinishAvailable ?? false; }
        }
        private void MoveToCenterOfParent()
        {
            if (Owner == null)
            {
                return;
            }

            // Example: an owner at Left 100 with width 800 and a dialog 400 wide gives (800-400)/2
            // = 200, so newLeft is 300. A dialog larger than its owner gives a negative offset,
            // which the checks below clamp to 0.
            double ownerWidthChangeHalf = (Owner.ActualWidth - this.ActualWidth) / 2;
            double ownerHeightChangeHalf = (Owner.ActualHeight - this.ActualHeight) / 2;

            double newLeft = Owner.Left + ownerWidthChangeHalf;
            double newTop = Owner.Top + ownerHeightChangeHalf;

            if (newTop < 0)
            {
                newTop = 0;
            }

            if (newLeft < 0)
            {
                newLeft = 0;
            }

            this.Left = newLeft;
            this.Top = newTop;
        }

        private void OnViewModelRequestClose(object sender, RequestCloseDialogEventArgs e)
        {
            this.viewModel.RequestClose -= OnViewModelRequestClose;
            this.LogDebug($"Closing dialog for {this.viewModel}, result: {e.Result}.");
            // Setting DialogResult on a window shown with ShowDialog closes it and becomes the
            // ShowDialog return value.
            this.DialogResult = e.Result;
        }

        public IWizardViewModel WizardViewModel
        {
            get
            {
                // The result is null when the view model is neither a wizard nor a wizard
                // provider. A provider's GetWizardViewModel is called on every read.
                return (this.viewModel as IWizardViewModel) ?? (this.viewModel as IWizardViewModelProvider)?.GetWizardViewModel();
            }
        }

        /// <summary>
        /// These explicit members expose the WPF DialogResult and ShowDialog through IDialogWindow.
        /// </summary>
        Boolean? IDialogWindow.DialogResult
        {
            get { return this.DialogResult; }
        }

        Boolean? IDialogWindow.ShowDialog()
        {
            return base.ShowDialog();
        }
        #endregion
    }
}
