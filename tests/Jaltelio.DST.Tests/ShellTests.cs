/*
 * Starts the whole application once per test run through a lazily created task, resolves its main
 * window view model, and waits until the navigation pane is ready and the first page is active.
 * Every test then awaits that same started instance, so whatever one test leaves behind (the
 * current page, the dialogs recorded by the window double) is seen by the next. The window double
 * records each dialog it is asked for and answers with a negative or empty result, so commands
 * that open dialogs finish without a user. A class fixture uninitializes the application after the
 * last test and empties the logger providers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Application;
using Jaltelio.DST.Application.Hosting;
using Jaltelio.DST.Application.ViewModels;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewServices;
using Xunit;

namespace Jaltelio.DST.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one Exit for the class and dispose it after the last test,
    /// which ends the shared application started below.
    /// </summary>
    public class ShellTests : IClassFixture<ShellTests.Exit>
    {
        // The main window's WPF services, replaced by a double that answers every dialog with "no" / "cancel".
        [Export(typeof(IDialogServices), typeof(IDispatcherServices), typeof(IWindowServices), LifeStyle = ComponentLifeStyle.Singleton, AsSelf = true)]
        public class WindowServicesDouble : IDialogServices, IDispatcherServices, IWindowServices
        {
            /// <summary>
            /// Holds the title, or the view model for ShowDialogAsync, of each dialog requested, in
            /// call order; Answer locks it so concurrent requests cannot corrupt the list.
            /// </summary>
            public readonly List<object> Shown = new List<object>();

            /// <summary>
            /// File and folder dialogs answer null, as a cancelled dialog would, and are not
            /// recorded in Shown.
            /// </summary>
            public Task<string> ShowSaveFileDialogAsync(string filter, string key, string initialDirectoryPath = null, string extension = null, string fileName = null) => Task.FromResult<string>(null);
            public Task<IEnumerable<string>> ShowOpenFileDialogAsync(string filter, string key, bool allowMultipleFiles = false, string initialDirectoryPath = null, string extension = null) => Task.FromResult<IEnumerable<string>>(null);
            public Task<string> ShowFolderBrowserDialogAsync(string key, string initialDirectoryPath = null) => Task.FromResult<string>(null);
            public Task<bool> ShowYesNoMessageBoxAsync(string title, string message, MessageBoxIcon icon) => Answer(title, false);
            /// <summary>
            /// Yes/no/cancel answers null, the cancel answer; the yes/no and OK/cancel dialogs
            /// answer false.
            /// </summary>
            public Task<bool?> ShowYesNoCancelMessageBoxAsync(string title, string message, MessageBoxIcon icon) => Answer(title, (bool?)null);
            public Task ShowOkMessageBoxAsync(string title, string message, MessageBoxIcon icon) => Answer(title, true);
            public Task ShowOkMessageBoxAsync(object owner, string title, string message, MessageBoxIcon icon) => Answer(title, true);
            public Task<SecureString> ShowEnterPasswordDialogAsync(string title) => Answer(title, (SecureString)null);
            /// <summary>
            /// Records the view model itself rather than a title, so a test can check which dialog
            /// type was shown.
            /// </summary>
            public Task<bool> ShowDialogAsync(IDialogViewModel viewModel, string groupBoxTitle = null, bool hasCancelButton = true) => Answer(viewModel, false);
            public Task<bool> ShowOkCancelMessageBoxAsync(string title, string message, MessageBoxIcon icon) => Answer(title, false);
            /// <summary>
            /// Runs the operation at once on the calling thread instead of dispatching it, so code
            /// that marshals to the UI works without a window.
            /// </summary>
            public Task<TResult> InvokeAsync<TResult>(Func<TResult> operation) => Task.FromResult(operation());
            public Task InvokeAsync(Func<Task> operation) => operation();
            public Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation) => operation();
            public bool IsReady => true;
            public event EventHandler Ready;
            public event CancelEventHandler Closing;
            /// <summary>
            /// Counts Close calls; Close does not raise Closing, and RaiseClosing lets a test raise
            /// it by hand.
            /// </summary>
            public int CloseCount;
            public void Close() => CloseCount++;
            public void RaiseClosing(CancelEventArgs e) => Closing?.Invoke(this, e);
            public object OpenChildWindow(IViewModel viewModel, string titleStringId = null) => null;

            /// <summary>
            /// Records what was shown and returns an already completed task carrying the fixed
            /// answer.
            /// </summary>
            private Task<T> Answer<T>(object shown, T answer)
            {
                lock (Shown) Shown.Add(shown);
                return Task.FromResult(answer);
            }
        }

        // A page that records its activations and may refuse to be left.
        [Export]
        public class TestPage : WorkspaceAreaViewModel
        {
            /// <summary>
            /// Gets "active" on each activation and "popped" or "covered" on each inactivation, in
            /// order.
            /// </summary>
            public readonly List<string> Steps = new List<string>();
            public bool RefusesToLeave;
            public override string Caption => "Test";
            /// <summary>
            /// Makes the shell dispose the page once it is popped, which the navigation test checks
            /// through IsDisposed.
            /// </summary>
            public override bool ShouldDisposeWhenPopped => true;
            protected override async Task OnActivatedAsync() => Steps.Add("active");
            /// <summary>
            /// Only a pop is refused: with RefusesToLeave true, isPopped true gives false, while
            /// being covered by a pushed page (isPopped false) always returns true.
            /// </summary>
            protected override async Task<bool> OnInactivatedAsync(bool isPopped) { Steps.Add(isPopped ? "popped" : "covered"); return !(isPopped && RefusesToLeave); }
        }

        /// <summary>
        /// Host handed to Initialize; its ForceShutdown does nothing.
        /// </summary>
        private sealed class Host : IApplicationHost
        {
            public Task ForceShutdown(int exitCode) => Task.CompletedTask;
        }

        // The program started as WindowsApplicationHost starts it; its main window view model as MainWindow gets it,
        // and the page the start shows (the tests begin once the navigation pane has shown it).
        private static readonly Lazy<Task<(IApplication App, MainWindowViewModel MainWindow, IWorkspaceAreaViewModel StartPage)>> started = new Lazy<Task<(IApplication, MainWindowViewModel, IWorkspaceAreaViewModel)>>(() => Task.Run(async () =>
        {
            // The log folder is a Windows path, relative here: keep it in the output folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The true argument lets Activator use a non-public constructor.
            var application = (IApplication)Activator.CreateInstance(typeof(DSTApplication), true);
            // Initialize must report success, or every test that awaits the shared start fails
            // here.
            Assert.True(application.Initialize(new Host()));

            var mainWindow = application.Container.Resolve<MainWindowViewModel>();
            await mainWindow.NavigationPaneViewModel.IsReadyAsync;
            // Navigation to the start page finishes after the pane is ready, so the test polls
            // until a current page exists and is active.
            await UntilAsync(() => mainWindow.CurrentWorkspaceAreaViewModel?.IsActive == true);
            return (application, mainWindow, mainWindow.CurrentWorkspaceAreaViewModel);
        }));

        // After the last shell test the program ends as its host ends it at exit: the IMC API client stops the imc_api
        // the program started. Its file logger's Windows path is relative here: nothing writes there afterwards (the test
        // host may be in the project's folder by then, where such a folder breaks the next build).
        public sealed class Exit : IDisposable
        {
            public void Dispose()
            {
                // Only stops the application if some test started it; reading Value otherwise
                // would start it just to stop it.
                if (started.IsValueCreated)
                {
                    started.Value.Result.App.Uninitialize();
                    // An empty provider array leaves the log manager with no loggers, so log calls
                    // after shutdown write nothing.
                    LogManager.Initialize(new ILoggerProvider[0]);
                }
            }
        }

        /// <summary>
        /// Polls up to 200 times at 50 ms, about ten seconds, then asserts once more so a timeout
        /// fails the test instead of returning quietly.
        /// </summary>
        private static async Task UntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task StartShowsTheNavigationPaneAndTheMySitesPage()
        {
            // The tuple comes from the shared start, so this checks the page that the start itself
            // showed.
            var (_, mainWindow, startPage) = await started.Value;

            Assert.IsType<MySitesWorkspaceAreaViewModel>(startPage);
            // Menu item names must match in this exact order.
            Assert.Equal(new[] { "connect", "sites", "package-manager", "settings", "support" }, mainWindow.NavigationPaneViewModel.MenuItemViewModels.Select(i => i.Name));
        }

        [Fact]
        public async Task PagesArePushedPoppedAndLeftOnlyWhenAllowed()
        {
            var (app, mainWindow, _) = await started.Value;
            // Settings becomes the root under which the two test pages are pushed.
            Assert.True(await mainWindow.ShowSettingsAsync());
            var root = mainWindow.CurrentWorkspaceAreaViewModel;
            var page = app.Container.Resolve<TestPage>();
            var top = app.Container.Resolve<TestPage>();

            await mainWindow.PushWorkspaceAreaViewModelAsync(page);
            await mainWindow.PushWorkspaceAreaViewModelAsync(top);
            Assert.False(root.IsActive);
            // The lower page was activated when pushed, then covered when the top page was pushed
            // over it.
            Assert.Equal(new[] { "active", "covered" }, page.Steps);
            Assert.Equal(5, mainWindow.BreadcrumbViewModels.Count());

            // The breadcrumb's first item pops back to its page; a page that refuses stays unless forced.
            top.RefusesToLeave = true;
            // Executing the command starts navigation without awaiting it, hence the fixed delay
            // before checking the result.
            mainWindow.BreadcrumbViewModels.OfType<BreadcrumbItemViewModel>().First().GotoCommand.Execute(null);
            await Task.Delay(200);
            Assert.Same(top, mainWindow.CurrentWorkspaceAreaViewModel);
            // An unforced pop asks the page, which refuses; the forced pop below removes and
            // disposes it regardless.
            Assert.False(await mainWindow.PopWorkspaceAreaViewModelAsync(false));
            Assert.True(await mainWindow.PopWorkspaceAreaViewModelAsync(true));
            Assert.True(top.IsDisposed);
            // Uncovering the lower page activates it again, adding a third step.
            Assert.Equal(new[] { "active", "covered", "active" }, page.Steps);

            // With the refusing page gone, the same breadcrumb item now reaches the root, and the
            // popped test page is disposed.
            mainWindow.BreadcrumbViewModels.OfType<BreadcrumbItemViewModel>().First().GotoCommand.Execute(null);
            await UntilAsync(() => mainWindow.CurrentWorkspaceAreaViewModel == root && root.IsActive);
            Assert.True(page.IsDisposed);
        }

        [Fact]
        public async Task ConnectShowsTheConnectDialog()
        {
            var (app, mainWindow, _) = await started.Value;
            // The double is a singleton resolvable as itself, so this is the instance the main
            // window received.
            var dialogs = app.Container.Resolve<WindowServicesDouble>();

            // Connect returns false because the double answers the connect dialog with false.
            Assert.False(await mainWindow.ConnectToDeviceAsync());
            Assert.Contains(dialogs.Shown, d => d is ConnectDeviceDialogViewModel);
        }

        [Fact]
        public async Task AnErrorLoggedBecomesASystemErrorEvent()
        {
            // An error logged through LogManager is expected to appear in the event log as a
            // "system-error" item whose comment is the message; it is polled for, not read once.
            var events = (await started.Value).App.Container.Resolve<IEventLogServices>();
            LogManager.Current.GetLogger<ShellTests>().Error("shell-test-error");

            var query = new EventLogQuery();
            query.TypeIds.Add("system-error");
            await UntilAsync(() => events.FindItems(query).Any(i => i.Comment == "shell-test-error"));
        }
    }
}
