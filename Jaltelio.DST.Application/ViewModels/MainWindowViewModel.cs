/*
 * The main window keeps a stack of pages in a list whose last item is the current page. A push
 * first asks the current page to become inactive and drops the push if it refuses. A pop asks the
 * top page to become inactive, removes it and disposes it if it asks to be. Every change rebuilds
 * the breadcrumb and refreshes the commands. The root pages are created lazily once and shown by
 * clearing the whole stack; connecting to a device goes through a dialog and then opens the device
 * via My Sites. Once ready, it hooks window closing to confirm disconnection and runs the startup
 * jobs one after another in the background; these drive the shared progress bar, cancel token and
 * status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Application.ViewModels
{
    /// <summary>
    /// The view model of the main window: the navigation pane, the stack of pages (workspace areas) with its
    /// breadcrumb, and the busy overlay, progress bar and status line that the pages use.
    /// Pages import this manager, so they are created on navigation, never while this singleton is created.
    /// </summary>
    [Export(typeof(IWorkspaceAreaViewModelManager), LifeStyle = ComponentLifeStyle.Singleton, AsSelf = true)]
    public class MainWindowViewModel : ViewModelBase, IWorkspaceAreaViewModelManager, ILoadingIndicatorHost
    {
        #region Fields

        /// <summary>
        /// Used without null checks by device connection, window closing and the disconnect
        /// confirmation.
        /// </summary>
        [Import(required: true)]
        private readonly IDeviceServices _deviceServices;

        [Import(required: true)]
        private readonly IAppDataServices _appDataServices;

        /// <summary>
        /// May be null; each startup job that uses it returns early in that case.
        /// </summary>
        [Import(AllowDefault = true)]
        private readonly IExternalSoftwareServices _externalSoftwareServices;

        /// <summary>
        /// Only PushWorkspaceAreaViewModelAsync adds to it and only PopAsync removes from it, each
        /// followed by OnWorkspaceAreaViewModelsChanged; index 0 is the root page.
        /// </summary>
        private readonly List<IWorkspaceAreaViewModel> _workspaceAreaViewModels = new List<IWorkspaceAreaViewModel>();
        /// <summary>
        /// Rebuilt from scratch on every stack change, with page items and separators alternating.
        /// </summary>
        private readonly ObservableCollection<object> _breadcrumbViewModels = new ObservableCollection<object>();

        /// <summary>
        /// Cached root pages, each created on first use and reused afterwards.
        /// </summary>
        private MySitesWorkspaceAreaViewModel _mySites;
        private PackageManagerWorkspaceAreaViewModel _packageManager;
        private SettingsWorkspaceAreaViewModel _settings;
        private SupportWorkspaceAreaViewModel _support;

        private bool _showLoadingIndicator;
        private bool _showCancel;
        private bool _canCancel;
        private CancellationTokenSource _tokenSource;
        private string _progressText;
        private int _progressValue;
        private bool _showProgressBar;
        private string _statusText;
        private int _statusProgress;
        /// <summary>
        /// Set only after the user said Yes and all devices were disconnected, so the Closing
        /// raised by the resulting Close call is let through.
        /// </summary>
        private bool _isDisconnectionOnExitConfirmed;

        #endregion

        #region Constructors

        public MainWindowViewModel()
        {
            // Back is enabled only with more than one page, so the root page cannot be popped this
            // way; it pops without force, so the page may refuse.
            BackCommand = Commands.CreateAsyncCommand("back", () => PopWorkspaceAreaViewModelAsync(false), () => _workspaceAreaViewModels.Count > 1);
            // Enabled only while CanCancel is set and a token source exists; both setters call
            // Commands.NotifyAll so the button follows.
            CancelCommand = Commands.CreateCommand("cancel", () => TokenSource?.Cancel(), () => CanCancel && TokenSource != null);
        }

        #endregion

        #region Properties

        public NavigationPaneViewModel NavigationPaneViewModel { get; private set; }

        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public IWorkspaceAreaViewModel CurrentWorkspaceAreaViewModel => _workspaceAreaViewModels.LastOrDefault();

        public IEnumerable<object> BreadcrumbViewModels => _breadcrumbViewModels;

        public ICommand BackCommand { get; }

        public ICommand CancelCommand { get; }

        public bool ShowLoadingIndicator
        {
            get => _showLoadingIndicator;
            set => SetPropertyBackingField(ref _showLoadingIndicator, value);
        }

        public bool ShowCancel
        {
            get => _showCancel;
            set => SetPropertyBackingField(ref _showCancel, value);
        }

        public bool CanCancel
        {
            get => _canCancel;
            set => SetPropertyBackingField(ref _canCancel, value, () => Commands.NotifyAll());
        }

        public CancellationTokenSource TokenSource
        {
            get => _tokenSource;
            set => SetPropertyBackingField(ref _tokenSource, value, () => Commands.NotifyAll());
        }

        public string ProgressText
        {
            get => _progressText;
            set => SetPropertyBackingField(ref _progressText, value);
        }

        public int ProgressValue
        {
            get => _progressValue;
            set => SetPropertyBackingField(ref _progressValue, value);
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set => SetPropertyBackingField(ref _showProgressBar, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => SetPropertyBackingField(ref _statusText, value);
        }

        public int StatusProgress
        {
            get => _statusProgress;
            set => SetPropertyBackingField(ref _statusProgress, value);
        }

        /// <summary>
        /// Also used by NavigateToDeviceAsync and the package download startup job, which creates
        /// it if no navigation has done so yet.
        /// </summary>
        private MySitesWorkspaceAreaViewModel MySites => _mySites ?? (_mySites = GetViewModelFactory<MySitesWorkspaceAreaViewModel>().CreateViewModel());

        private PackageManagerWorkspaceAreaViewModel PackageManager => _packageManager ?? (_packageManager = GetViewModelFactory<PackageManagerWorkspaceAreaViewModel>().CreateViewModel());

        #endregion

        #region Navigation

        /// <summary>
        /// Returns false when the dialog is cancelled. Otherwise it builds a device from the
        /// dialog's choices and opens it; when that fails with listed reasons, the user may retry
        /// with the same choices.
        /// </summary>
        public async Task<bool> ConnectToDeviceAsync()
        {
            using (var dialogViewModel = GetViewModelFactory<ConnectDeviceDialogViewModel>().CreateViewModel())
            {
                if (!await DialogServices.ShowDialogAsync(dialogViewModel))
                {
                    return false;
                }

                // Repeats only when the user presses Ok on the error box of a failure that has
                // reasons.
                while (true)
                {
                    ShowLoadingIndicator = true;
                    try
                    {
                        var connectionMethod = dialogViewModel.CreateConnectionMethod();
                        var siteId = dialogViewModel.SelectedSite?.Id;

                        // A simulated device with a chosen product support version is generated
                        // from that version; every other case uses the product meta and the
                        // preset's bus and protocol.
                        var device = dialogViewModel.IsSimulated && dialogViewModel.SelectedProductSupportVersion != null
                            ? await _deviceServices.GenerateDeviceWithSpecificProductSupportVersion(dialogViewModel.SelectedProductSupportVersion, connectionMethod, siteId, CancellationToken.None)
                            : await _deviceServices.GenerateDeviceAsync(dialogViewModel.SelectedProductMeta, dialogViewModel.SelectedConnectionPreset.Bus, dialogViewModel.SelectedConnectionPreset.Protocol, connectionMethod, siteId, CancellationToken.None);

                        // Returns true even when NavigateToDeviceAsync returned early because a
                        // page refused to be left.
                        await NavigateToDeviceAsync(device.SiteId, device.Id);
                        return true;
                    }
                    catch (Exception e)
                    {
                        this.LogError(e, $"Failed to connect to a device. Reason: {e.Message}");
                        // Any other exception gets the device title and its raw message.
                        var failure = e as DeviceConnectionFailedException;
                        var title = Strings.Get(failure?.IsAdapter == true ? "FailedToConnectToAdapter" : "FailedToConnectToDevice");
                        var message = failure == null ? e.Message : GetConnectionFailureMessage(failure, dialogViewModel.SelectedProductMeta);

                        // The steps of a failure end with "Press Ok to reconnect".
                        if (failure?.Reasons.Any() != true)
                        {
                            // Without reasons (or for other exceptions) only Ok is offered, and
                            // the attempt ends.
                            await DialogServices.ShowOkMessageBoxAsync(title, message, MessageBoxIcon.Error);
                            return false;
                        }

                        // Ok tries again with the same dialog choices; Cancel gives up.
                        if (!await DialogServices.ShowOkCancelMessageBoxAsync(title, message, MessageBoxIcon.Error))
                        {
                            return false;
                        }
                    }
                    finally
                    {
                        // Runs after the catch, so the overlay stays up while the error box is
                        // shown and is set again by the next attempt.
                        ShowLoadingIndicator = false;
                    }
                }
            }
        }

        /// <summary>
        /// For NotResponding with reasons A and B the message is "&lt;not
        /// responding&gt;\n\n&lt;steps&gt;:\nA\nB"; failure kinds other than the two named ones get
        /// the reconnect text with the selected product title.
        /// </summary>
        private string GetConnectionFailureMessage(DeviceConnectionFailedException failure, IProductMeta productMeta)
        {
            switch (failure.Failure)
            {
                case DeviceConnectionFailure.NotResponding:
                    return Strings.Get("TheDeviceIsNotResponding")
                        + (failure.Reasons.Any() ? "\n\n" + Strings.Get("ConnectionFailedSteps") + ":\n" + string.Join("\n", failure.Reasons) : "");
                case DeviceConnectionFailure.NoLongerCompatible:
                    return Strings.Get("ProductIsNoLongerCompatible");
                default:
                    return Strings.Format("ReconnectToDisconnectedDevice", productMeta.Title);
            }
        }

        public Task<bool> ShowMySitesAsync() => ShowRootWorkspaceAreaViewModelAsync(MySites);

        public Task<bool> ShowPackageManagerAsync() => ShowRootWorkspaceAreaViewModelAsync(PackageManager);

        /// <summary>
        /// Settings and Support are cached inline, like the lazily created properties above.
        /// </summary>
        public Task<bool> ShowSettingsAsync() => ShowRootWorkspaceAreaViewModelAsync(_settings ?? (_settings = GetViewModelFactory<SettingsWorkspaceAreaViewModel>().CreateViewModel()));

        public Task<bool> ShowSupportAsync() => ShowRootWorkspaceAreaViewModelAsync(_support ?? (_support = GetViewModelFactory<SupportWorkspaceAreaViewModel>().CreateViewModel()));

        /// <summary>
        /// Pops every page; stops at a page that refuses to be left.
        /// </summary>
        /// <returns>true if no page is left.</returns>
        public async Task<bool> ClearWorkspaceAreaViewModelsAsync()
        {
            // Pops without activating each exposed page; the loop ends on an empty stack or at the
            // first page that refuses.
            var isPopped = false;
            while (_workspaceAreaViewModels.Count > 0 && await PopAsync(false, activateNext: false))
            {
                isPopped = true;
            }

            // Only when something was popped and a refusing page is now on top is that page
            // activated again; if the first page refuses, nothing is reactivated.
            if (isPopped && CurrentWorkspaceAreaViewModel != null)
            {
                await CurrentWorkspaceAreaViewModel.SetActiveAsync();
            }

            // An empty stack returns true without popping anything.
            return _workspaceAreaViewModels.Count == 0;
        }

        /// <summary>
        /// Does nothing more when the stack could not be cleared; otherwise it opens the site and
        /// then the device inside it.
        /// </summary>
        public async Task NavigateToDeviceAsync(string siteId, string deviceId)
        {
            if (!await ShowMySitesAsync())
            {
                return;
            }

            var siteViewModel = await MySites.OpenSiteAsync(siteId);
            await siteViewModel.OpenDeviceAsync(deviceId);
        }

        /// <summary>
        /// On refusal, returns false and leaves the stack partly popped, with the refusing page on
        /// top.
        /// </summary>
        private async Task<bool> ShowRootWorkspaceAreaViewModelAsync(IWorkspaceAreaViewModel workspaceAreaViewModel)
        {
            if (!await ClearWorkspaceAreaViewModelsAsync())
            {
                return false;
            }

            await PushWorkspaceAreaViewModelAsync(workspaceAreaViewModel);
            return true;
        }

        #endregion

        #region IWorkspaceAreaViewModelManager

        /// <summary>
        /// The current page is asked with false here, but with true by PopAsync. A refusal drops
        /// the push silently; the order is deactivate the old page, add, rebuild the breadcrumb,
        /// then activate the new page.
        /// </summary>
        public async Task PushWorkspaceAreaViewModelAsync(IWorkspaceAreaViewModel workspaceAreaViewModel)
        {
            if (CurrentWorkspaceAreaViewModel != null && !await CurrentWorkspaceAreaViewModel.SetInactiveAsync(false))
            {
                return;
            }

            _workspaceAreaViewModels.Add(workspaceAreaViewModel);
            OnWorkspaceAreaViewModelsChanged();

            await workspaceAreaViewModel.SetActiveAsync();
        }

        /// <summary>
        /// With force, the top page is removed even if it refuses.
        /// </summary>
        public Task<bool> PopWorkspaceAreaViewModelAsync(bool force)
        {
            return PopAsync(force, activateNext: true);
        }

        /// <summary>
        /// No-op when the page is not on the stack. It pops down to that page without activating
        /// the pages in between, stops at a refusal, and then activates whichever page ends up on
        /// top.
        /// </summary>
        public async Task PopUntilWorkspaceAreaViewModelAsync(IWorkspaceAreaViewModel workspaceAreaViewModel)
        {
            if (!_workspaceAreaViewModels.Contains(workspaceAreaViewModel))
            {
                return;
            }

            var isPopped = false;
            while (CurrentWorkspaceAreaViewModel != workspaceAreaViewModel && await PopAsync(false, activateNext: false))
            {
                isPopped = true;
            }

            if (isPopped)
            {
                await CurrentWorkspaceAreaViewModel.SetActiveAsync();
            }
        }

        /// <summary>
        /// Returns false on an empty stack, or on refusal without force; when forced,
        /// SetInactiveAsync(true) is still called but its answer is ignored.
        /// </summary>
        private async Task<bool> PopAsync(bool force, bool activateNext)
        {
            var workspaceAreaViewModel = CurrentWorkspaceAreaViewModel;
            if (workspaceAreaViewModel == null)
            {
                return false;
            }

            if (!await workspaceAreaViewModel.SetInactiveAsync(true) && !force)
            {
                return false;
            }

            // The page is removed before it may be disposed, so the breadcrumb rebuild no longer
            // sees it.
            _workspaceAreaViewModels.Remove(workspaceAreaViewModel);
            if (workspaceAreaViewModel.ShouldDisposeWhenPopped)
            {
                workspaceAreaViewModel.Dispose();
            }

            // The breadcrumb is rebuilt before the next page is activated.
            OnWorkspaceAreaViewModelsChanged();

            if (activateNext && CurrentWorkspaceAreaViewModel != null)
            {
                await CurrentWorkspaceAreaViewModel.SetActiveAsync();
            }

            return true;
        }

        private void OnWorkspaceAreaViewModelsChanged()
        {
            // The old items are captured before Clear and disposed afterwards; OfType keeps only
            // the disposable ones.
            var oldBreadcrumbViewModels = _breadcrumbViewModels.OfType<IDisposable>().ToArray();
            _breadcrumbViewModels.Clear();
            DisposeHelper.DisposeMany(oldBreadcrumbViewModels);

            foreach (var workspaceAreaViewModel in _workspaceAreaViewModels)
            {
                // Example: three pages give item, ">", item, ">", item, five entries.
                if (_breadcrumbViewModels.Count > 0)
                {
                    _breadcrumbViewModels.Add(new BreadcrumbSeparator(">"));
                }

                _breadcrumbViewModels.Add(GetViewModelFactory<BreadcrumbItemViewModel>().CreateViewModel(vm => vm.Setup(workspaceAreaViewModel)));
            }

            // CurrentWorkspaceAreaViewModel is computed, so its change is announced by hand;
            // NotifyAll re-evaluates Back's predicate.
            NotifyPropertyChanged(nameof(CurrentWorkspaceAreaViewModel));
            Commands.NotifyAll();
        }

        #endregion

        #region Overrides

        protected override void OnCreated()
        {
            base.OnCreated();

            // Created once, in OnCreated, before OnReadyAsync.
            NavigationPaneViewModel = GetViewModelFactory<NavigationPaneViewModel>().CreateViewModel();
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            var windowServices = GetViewServices<IWindowServices>();
            // Closing is watched only when window services are available.
            if (windowServices != null)
            {
                windowServices.Closing += HandleWindowClosing;
            }

            // Not awaited, so readiness does not wait for the startup jobs; each job catches its
            // own exceptions.
            _ = RunStartupJobsAsync();
        }

        protected override void OnRegisterDropHandlers()
        {
            base.OnRegisterDropHandlers();

            // Files dropped on the window go to the current page.
            RegisterDropHandler(".*", filePaths => (CurrentWorkspaceAreaViewModel as ViewModelBase)?.HandleDrop(filePaths));
        }

        #endregion

        #region Closing

        /// <summary>
        /// Asks before closing while devices are connected (setting IsDeviceDisconnectionOnExitCheckEnabled): the window
        /// stays open on No, and closes once they are disconnected on Yes.
        /// </summary>
        private void HandleWindowClosing(object sender, CancelEventArgs e)
        {
            // The connected devices are queried on every Closing event.
            var devices = _deviceServices.GetConnectedDevices().ToArray();
            // Closing goes ahead when disconnection was already confirmed, when the check is
            // switched off, or when no device is connected.
            if (_isDisconnectionOnExitConfirmed || !ApplicationSettings._.IsDeviceDisconnectionOnExitCheckEnabled || devices.Length == 0)
            {
                return;
            }

            // Cancelled synchronously because the handler cannot await the dialog;
            // ConfirmDisconnectionOnExitAsync closes the window itself later. The sender must be
            // the IWindowServices instance.
            e.Cancel = true;
            _ = ConfirmDisconnectionOnExitAsync(devices, (IWindowServices)sender);
        }

        private async Task ConfirmDisconnectionOnExitAsync(IEnumerable<IDevice> devices, IWindowServices windowServices)
        {
            var message = Strings.Get("TheFollowingDevicesAreStillConnected") + "\n" + string.Join("\n", devices.Select(d => d.Name))
                + "\n\n" + Strings.Get("TheseDevicesWillBeDisconnected") + "\n" + Strings.Get("DoYouWishToContinue");
            // On No the window stays open and the flag stays false, so the next attempt to close
            // asks again.
            if (!await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("ActiveConnections"), message, MessageBoxIcon.Question))
            {
                return;
            }

            await _deviceServices.DisconnectAllConnectedDevicesAsync(DeviceDisconnectionReason.ManualShutdown);
            // Set before Close so that the reentrant Closing passes the check in
            // HandleWindowClosing.
            _isDisconnectionOnExitConfirmed = true;
            windowServices.Close();
        }

        #endregion

        #region Startup jobs

        private async Task RunStartupJobsAsync()
        {
            // One job failing does not skip the others. The IOM download needs the records the update check fills.
            await RunStartupJobAsync(RemindOfFtdiDriversAsync);
            await RunStartupJobAsync(OfferNewerDstAsync);
            await RunStartupJobAsync(DownloadLatestIomAsync);
            // Runs last; PackageManager is created here if no navigation has created it yet.
            await RunStartupJobAsync(() => PackageManager.DownloadSoftwarePackagesAsync());
        }

        /// <summary>
        /// Logs and swallows any exception, so the next job still runs.
        /// </summary>
        private async Task RunStartupJobAsync(Func<Task> job)
        {
            try
            {
                await job();
            }
            catch (Exception e)
            {
                this.LogError(e, $"A startup job failed. Reason: {e.Message}");
            }
        }

        /// <summary>
        /// Asks whether to download and install a newer DST, once its release notes were read if the user wishes;
        /// downloads it with the main window's progress bar (cancellable) and starts its installer.
        /// </summary>
        private async Task OfferNewerDstAsync()
        {
            // The check runs via Task.Run; the method returns when the services are absent or no
            // newer version exists.
            if (_externalSoftwareServices == null || !await Task.Run(() => _externalSoftwareServices.IsNewerDSTAvailableAsync()))
            {
                return;
            }

            // Yes: update, No: read the release notes first (asked again), Cancel: not now.
            var message = Strings.Get("InstallNewestDST") + "\n\n" + Strings.Get("Yes") + ": " + Strings.Get("Update") + "\n" + Strings.Get("No") + ": " + Strings.Get("ReleaseNote");
            bool? answer;
            // No (false) opens the release notes and asks again; Yes (true) or Cancel (null)
            // leaves the loop.
            while ((answer = await DialogServices.ShowYesNoCancelMessageBoxAsync(Strings.Get("SoftwareUpdate"), message, MessageBoxIcon.Question)) == false)
            {
                await _externalSoftwareServices.OpenReleaseNoteAsync();
            }

            // Cancel gives null and skips the download.
            if (answer != true)
            {
                return;
            }

            ProgressText = Strings.Get("DownloadDst");
            ProgressValue = 0;
            ShowProgressBar = true;
            TokenSource = new CancellationTokenSource();
            // Set after TokenSource, so the Cancel command sees both conditions true.
            CanCancel = true;
            try
            {
                // Progress<int> reports through the context captured when it is created here;
                // CancelCommand cancels this token.
                var path = await _externalSoftwareServices.DownloadLatestDstAsync(new Progress<int>(p => ProgressValue = p), TokenSource.Token);
                ProgressText = Strings.Get("DownloadSuccessful");
                await _externalSoftwareServices.InstallDstAsync(path);
            }
            catch (OperationCanceledException)
            {
                ProgressText = Strings.Get("UpdateCanceled");
            }
            catch (Exception e)
            {
                LogWarning($"The latest DST could not be downloaded. Reason: {e.Message}");
                ProgressText = Strings.Get("UpdateInterrupted");
            }
            finally
            {
                // Cancel is disabled and the token dropped first; the final text stays visible for
                // one second before the bar hides.
                CanCancel = false;
                TokenSource = null;
                await Task.Delay(1000);
                ShowProgressBar = false;
            }
        }

        /// <summary>
        /// Downloads the latest IOM documents (the Support page opens the one of the current language), with its status text.
        /// </summary>
        private async Task DownloadLatestIomAsync()
        {
            // Returns before touching the status text.
            if (_externalSoftwareServices == null)
            {
                return;
            }

            StatusText = Strings.Get("DownloadingLatestIOM");
            try
            {
                await _externalSoftwareServices.DownloadLatestIomAsync();
                StatusText = Strings.Get("DownloadedLatestIOM");
            }
            catch (Exception e)
            {
                LogWarning($"The latest IOM could not be downloaded. Reason: {e.Message}");
                StatusText = Strings.Get("FailedIOMDownload");
            }

            // The final message, success or failure, stays for five seconds and is then cleared.
            await Task.Delay(5000);
            StatusText = string.Empty;
        }

        /// <summary>
        /// Offers to install the FTDI drivers (needed by the USB serial converters) unless the reminder is switched off
        /// (developer menu of the My Sites page).
        /// </summary>
        private async Task RemindOfFtdiDriversAsync()
        {
            // The reminder is on by default: a missing "ftdi-reminder" value counts as true.
            if (_externalSoftwareServices == null || !_appDataServices.User.GetValue("ftdi-reminder", true))
            {
                return;
            }

            try
            {
                if (await _externalSoftwareServices.IsFtdiInstalledAsync())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                // When the check itself fails, nothing is asked.
                LogWarning($"Unable to find out whether the FTDI drivers are installed. Reason: {e.Message}");
                return;
            }

            var message = Strings.Get("NoFTDIDriversInstalled") + "\n" + Strings.Get("FTDIDriversRequired") + "\n\n" + Strings.Get("InstallYesNo");
            // No leaves the stored setting unchanged, so the question comes again at the next
            // start.
            if (await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("FtdiDrivers"), message, MessageBoxIcon.Question))
            {
                await _externalSoftwareServices.InstallFtdiDriversAsync();
            }
        }

        #endregion
    }
}
