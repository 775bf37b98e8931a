/*
 * Main application window. It is exported as a singleton under the window, dialog and dispatcher
 * service interfaces as well as itself. The container's call to Initialize sets the view model,
 * loads the XAML and applies the UI scaling, reapplying it whenever the setting changes. On load
 * it restores the saved maximized state or size from user app data, and afterwards it writes every
 * state or size change back to that data.
 */
namespace Jaltelio.DST.Application.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Ioc;
    using Presentation.ViewServices;
    using ViewModels;
    using System.Windows.Controls.Primitives;
    using Jaltelio.DST.Presentation.Controls.CaptionButtons;
    using Jaltelio.DST.Presentation.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [Export(
        typeof(IWindowServices),
        typeof(IDialogServices),
        typeof(IDispatcherServices),
        LifeStyle = ComponentLifeStyle.Singleton,
        AsSelf = true)]
    public partial class MainWindow : WindowBase
    {
        [Import(true)]
        private readonly IApplicationServices applicationServices;

        [Initialize]
        private void Initialize(MainWindowViewModel viewModel)
        {
            this.DataContext = viewModel;

            this.InitializeComponent();
            this.Loaded += this.HandleLoaded;

            this.ApplyUIScaling();
            // Dispatcher.Invoke runs ApplyUIScaling on the window's thread whichever thread raises
            // the event.
            this.applicationServices.UIScalingChanged += (sender, e) => this.Dispatcher.Invoke(this.ApplyUIScaling);
        }

        // The content is drawn at the user's UI scaling.
        private void ApplyUIScaling()
        {
            // A UIScaling of 1.25 enlarges content by 25%. As a LayoutTransform, the scale takes
            // part in layout.
            this.root.LayoutTransform = new ScaleTransform(this.applicationServices.UIScaling, this.applicationServices.UIScaling);
        }

        private void HandleLoaded(Object sender, RoutedEventArgs e)
        {
            // A saved maximized flag takes precedence. Otherwise the size is restored only when
            // both width and height were stored.
            if (this.AppDataServices.User.TryGetValue<Boolean>(out var isMaximized, "is-mainwindow-maximized") && isMaximized)
            {
                this.WindowState = WindowState.Maximized;
            }
            else if (this.AppDataServices.User.TryGetValue<Double>(out var width, "mainwindow-width")
                && this.AppDataServices.User.TryGetValue<Double>(out var height, "mainwindow-height"))
            {
                this.Width = width;
                this.Height = height;
            }

            // The handlers are attached after the saved state is applied.
            this.SizeChanged += this.HandleSizeChanged;
            this.StateChanged += this.HandleStateChanged;
        }

        private void HandleStateChanged(Object sender, EventArgs e)
        {	
            this.AppDataServices.User.SetValue("is-mainwindow-maximized", this.WindowState == WindowState.Maximized);
        }

        private void HandleSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            this.AppDataServices.User.SetValue("mainwindow-width", this.Width);
            this.AppDataServices.User.SetValue("mainwindow-height", this.Height);
        }

        protected override Type GetChildWindowType()
        {
            return typeof(ChildWindow);
        }

        public MainWindow()
            : base(CaptionType.ControlBox, false)
        {
        }
    }
}
