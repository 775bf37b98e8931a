/*
 * Backs one device's workspace page: on ready it builds the product's first layout as a tree of
 * container view models and warns when an upgrade is flagged, and it forwards page activation and
 * inactivation to that tree. Device events arrive through the handlers wired in
 * OnSubscribeToModel, and each handler refreshes the menu, properties and commands through
 * InvokeOnUIThread. A product change tears the layout tree down and rebuilds it, and a
 * simulator-settings change rebuilds the menu, whose items depend on developer mode and simulator
 * settings. The same state is exposed to automation as lazily evaluated properties and two
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Jaltelio.DST.Automation;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Simulator;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Json;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Settings;
using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(ComponentLifeStyle.Multiple)]
    public class DeviceWorkspaceAreaViewModel : WorkspaceAreaViewModel<IDevice>
    {
        /// <summary>
        /// Backing fields for IsConnecting and IsLoading. Both setters write the same
        /// ShowLoadingIndicator flag on the main window, so the indicator follows whichever of the
        /// two was set last.
        /// </summary>
        private bool _isConnecting;
        private bool _isLoading;

        /// <summary>
        /// Services are filled in through [Import] field injection. The constructor does not touch
        /// them.
        /// </summary>
        [Import]
        private readonly IDeviceServices _deviceServices;

        [Import]
        private readonly IWindowServices _windowServices;

        [Import]
        private readonly IVersioningServices _versioningServices;

        [Import]
        private readonly IDialogServices _dialogServices;

        [Import]
        private readonly ILanguageServices _languageServices;

        public DeviceWorkspaceAreaViewModel()
        {
            // The command can run only while the model reports a connection. The event handlers
            // call Commands.NotifyAll after connection changes so this predicate can be checked
            // again.
            DisconnectCommand = Commands.CreateAsyncCommand(
                "disconnect",
                OnDisconnectAsync,
                () => IsConnected);

            // Paired with the removal in OnDispose. Without that removal, the settings event would
            // keep holding this instance's handler after the page is gone.
            SimulatorSettings.Changed += HandleSimulatorSettingsChanged;
        }

        /// <summary>
        /// Stays null unless OnReadyAsync takes the smart_fls branch. It is kept so automation can
        /// read the shown text through "please-upgrade-pcm-message".
        /// </summary>
        public string PleaseUpgradePCMSFLSMessage { get; private set; }

        /// <summary>
        /// Joins the product title and serial number, so a title "T" with serial "42" gives "T -
        /// 42". A null serial yields "T - ", because concatenating null adds nothing.
        /// </summary>
        public override string Caption => Model.Product.Meta.Title + " - " + Model.SerialNumber;

        /// <summary>
        /// Used by the UI to show the device's name.
        /// </summary>
        public string Name => Model.Name;

        /// <summary>
        /// A null product version produces "Product version: " with nothing after it.
        /// ProductSupportVersion below maps null to an empty string instead.
        /// </summary>
        public string Version => "Product version: " + Model.Product.Version;

        public string ProductSupportVersion => Model.Product.Version ?? "";

        /// <summary>
        /// Reads the global setting on every access, so it reflects changes made after the page was
        /// built.
        /// </summary>
        public bool IsDeveloperModeEnabled => ApplicationSettings.@_.IsDeveloperModeEnabled;

        public bool IsConnected => Model.IsConnected;

        public bool IsConnecting
        {
            get
            {
                return _isConnecting;
            }
            set
            {
                _isConnecting = value;

                // Mirrors the flag onto the main window's shared loading indicator before raising
                // the change notification.
                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>();
                mainWindowViewModel.ShowLoadingIndicator = _isConnecting;

                OnPropertyChanged(nameof(IsConnecting));
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>();
                mainWindowViewModel.ShowLoadingIndicator = _isLoading;

                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public ICommand ConnectCommand { get; }

        public ICommand DisconnectCommand { get; }

        /// <summary>
        /// False when the device has no adapter device. Otherwise it is whatever the adapter's
        /// connection-state check returns with all three flags false.
        /// </summary>
        public bool IsAdapterDeviceAvailable => Model.AdapterDevice?.CheckConnectionState(false, false, false) ?? false;

        /// <summary>
        /// True when the device itself flags a firmware update. Otherwise it falls back to the
        /// adapter's flag, and to false when there is no adapter. Example: device false and adapter
        /// true gives true; device false and no adapter gives false.
        /// </summary>
        public bool PcmNeedsToBeUpdated
        {
            get
            {
                if (!Model.ShouldUpdateFirmware)
                {
                    return Model.AdapterDevice?.ShouldUpdateFirmware ?? false;
                }

                return true;
            }
        }

        /// <summary>
        /// Null until InitializeLayout succeeds, null for products without layouts, and null
        /// briefly while HandleProductChanged rebuilds the tree.
        /// </summary>
        public ProductLayoutContainerViewModel RootLayoutContainerViewModel { get; private set; }

        /// <summary>
        /// Detaches the settings handler and disposes the layout tree before the base teardown. The
        /// tree may be null if no layout was ever built.
        /// </summary>
        protected override void OnDispose()
        {
            SimulatorSettings.Changed -= HandleSimulatorSettingsChanged;

            RootLayoutContainerViewModel?.Dispose();

            base.OnDispose();
        }

        /// <summary>
        /// Page mode pushes a new workspace area on top of this one. Dialog mode shows the activity
        /// modally and disposes it after it closes. Other modes do nothing.
        /// </summary>
        public async Task OpenActivityAsync(ActivityUsage activityUsage)
        {
            switch (activityUsage.Mode)
            {
                case ActivityMode.Page:
                    var activityHostWorkspaceAreaViewModel
                        = GetViewModelFactory<ActivityHostWorkspaceAreaViewModel>()
                        .CreateViewModel(activityUsage);
                    await WorkspaceAreaViewModelManager.PushWorkspaceAreaViewModelAsync(activityHostWorkspaceAreaViewModel);
                    break;
                case ActivityMode.Dialog:
                    var activityHostDialogViewModel
                        = GetViewModelFactory<ActivityHostDialogViewModel>()
                        .CreateViewModel(activityUsage);

                    await DialogServices.ShowDialogAsync(
                        activityHostDialogViewModel);
                    activityHostDialogViewModel.Dispose();

                    // Checked after the dialog closes, so if no connected device remains once the
                    // activity is done, all devices are deleted and this page is popped.
                    if (_deviceServices.GetConnectedDevices().IsEmpty())
                    {
                        await _deviceServices.DeleteAllDevicesAsync();

                        await WorkspaceAreaViewModelManager.PopWorkspaceAreaViewModelAsync(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// The layout is built before the upgrade check, so the page content exists before the
        /// blocking message box is shown.
        /// </summary>
        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();
            await InitializeLayout();

            if (PcmNeedsToBeUpdated)
            {
                // Looks at every connected device from the device services, not only this page's
                // model, for a product id of "smart_fls".
                if (_deviceServices.GetConnectedDevices().Any(x => x.Product.Id == "smart_fls"))
                {
                    LogWarning("PCM version is too old for leakage sensor. User should upgrade PCM.");
                    // The two literal arguments fill the localized template. The result is stored
                    // so automation can compare it.
                    PleaseUpgradePCMSFLSMessage = _languageServices.Format(
                        "PleaseUpgradePcm_Sfls",
                        "1.7",
                        "Demo sensor");

                    await _dialogServices.ShowOkMessageBoxAsync(
                        Strings.Get("Information"),
                        PleaseUpgradePCMSFLSMessage,
                        MessageBoxIcon.Information);
                }
                else
                {
                    LogWarning("PCM 001 software version is obsolete.");
                    await _dialogServices.ShowOkMessageBoxAsync(
                        Strings.Get("Information"),
                        Strings.Get("PleaseUpdatePcm_1") + " " + Strings.Get("PleaseUpdatePcm_2"),
                        MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Uses only the first layout of the product. The container is set up before it is
        /// activated, and the change notification lets bindings pick up the new tree. With no
        /// layout, it logs a warning and the root stays null.
        /// </summary>
        private async Task InitializeLayout()
        {
            var layout = Model.Product.Layouts.FirstOrDefault();
            if (layout == null)
            {
                LogWarning("No layout available for product \"" + Model.Product.Meta.Title + "\".");
                return;
            }

            RootLayoutContainerViewModel = GetViewModelFactory<ProductLayoutContainerViewModel>().CreateViewModel(layout.RootContainer);

            await RootLayoutContainerViewModel.SetupAsync();
            await RootLayoutContainerViewModel.ActivateAsync();

            NotifyPropertyChanged(nameof(RootLayoutContainerViewModel));
        }

        /// <summary>
        /// Each handler added here has a matching removal in OnUnsubscribeFromModel. A new model
        /// event must be added to both, or the handler keeps this instance attached to the device.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.Connected += HandleDeviceConnected;
            Model.Disconnected += HandleDeviceDisconnected;
            Model.ExclusiveModeChanged += HandleExclusiveModeChanged;
            Model.ProductChanged += HandleProductChanged;
            Model.FirmwareInstallationCompleted += HandleFirmwareInstallationCompleted;
            Model.FactoryResetCompleted += HandleFactoryResetCompleted;
            Model.Renamed += HandleDeviceRenamed;
        }

        /// <summary>
        /// Removes the handlers before the base unsubscribes, mirroring the order used when
        /// subscribing.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.Connected -= HandleDeviceConnected;
            Model.Disconnected -= HandleDeviceDisconnected;
            Model.ExclusiveModeChanged -= HandleExclusiveModeChanged;
            Model.ProductChanged -= HandleProductChanged;
            Model.FirmwareInstallationCompleted -= HandleFirmwareInstallationCompleted;
            Model.FactoryResetCompleted -= HandleFactoryResetCompleted;
            Model.Renamed -= HandleDeviceRenamed;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// The conditions are read only while the menu is built. HandleSimulatorSettingsChanged
        /// therefore rebuilds the menu when simulator settings change.
        /// </summary>
        protected override async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
        {
            await base.OnConfigureMenuAsync(menuBuilder);

            // Products with these ids get no serial-number entry. Every other product gets the
            // "Product" caption and the set-serial item.
            if (!(new string[] { "io", "pcm_001", "sdp_c1", "smart_fls" }.Contains(Model.Product.Id)))
            {
                menuBuilder
                    .AddCaption("Product")
                    .AddSelectable("set-serial", ResourceUris.ChangeImage, "SetSerialNumber", OnSetSerialNumberAsync);
            }

            if (ApplicationSettings.@_.IsDeveloperModeEnabled)
            {
                menuBuilder
                    .AddSelectable("change-product", ResourceUris.ChangeImage, "Change product", OnChangeProduct, CanChangeProduct)
                    .AddSelectable("reconnect-product", ResourceUris.ChangeImage, "Reconnect product", OnReconnectProduct, CanReconnectProduct)
                    .AddSelectable("rename", ResourceUris.RenameImage, "RenameDevice", OnRenameDeviceAsync);
            }

            // The simulator item is shown in developer mode or when simulation is enabled, but it
            // is enabled only when the model has a simulator.
            if (ApplicationSettings.@_.IsDeveloperModeEnabled || SimulatorSettings.@_.IsEnabled)
            {
                menuBuilder
                    .AddCaption("Simulation")
                    .AddSelectable("open-simulator-hmi", ResourceUris.SimulatorImage, "OpenSimulatorHMI", OnOpenSimulatorHMIAsync, () => Model.Simulator != null)
                    .AddSeparator();
            }

            // All three raw-dump items are enabled only while the model's connection-state check
            // returns true.
            if (ApplicationSettings.@_.IsDeveloperModeEnabled)
            {
                menuBuilder
                    .AddCaption("Raw dumps")
                    .AddSelectable("read-raw-dump", ResourceUris.AnalyzeImage, "Read raw dump from the device", OnReadRawDumpFromDevice, () => Model.CheckConnectionState(false, false, false))
                    .AddSelectable("write-raw-dump", ResourceUris.AnalyzeImage, "Write raw dump to the device", OnWriteRawDumpToDevice, () => Model.CheckConnectionState(false, false, false))
                    .AddSelectable("save-raw-dump", ResourceUris.AnalyzeImage, "Save raw dump to logs", OnSaveRawDumpToLogs, () => Model.CheckConnectionState(false, false, false))
                    .AddSeparator();
            }

            if (ApplicationSettings.@_.IsDeveloperModeEnabled)
            {
                menuBuilder
                    .AddCaption("Developer")
                    .AddSelectable("open-dump-view", ResourceUris.AnalyzeImage, "Open dump view", OnOpenDumpView)
                    .AddSelectable("print-to-console", ResourceUris.ConsoleImage, "PrintToConsole", OnPrintToConsole)
                    .AddSelectable("open-in-file-explorer", ResourceUris.FolderImage, "OpenInFileExplorer", OnOpenInFileExplorer)
                    .AddSelectable("clear-local-serial-number", ResourceUris.RemoveImage, "ClearLocalSerialNumber", OnClearLocalSerialNumber)
                    .AddSelectable("raise-event", ResourceUris.EventImage, "Raise event", OnRaiseEventAsync);
            }
        }

        /// <summary>
        /// For a model Id of "7", the path is "device-page.7".
        /// </summary>
        protected override Task<string> GetAutomationContextPathAsync()
        {
            return Task.FromResult("device-page." + Model.Id);
        }

        /// <summary>
        /// Every property is a lambda evaluated when automation reads it, so values track the
        /// current state rather than the state at setup.
        /// </summary>
        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            // "activity-ids" flattens the layout tree and prefers a container's activity usage
            // over its activity. It skips containers with neither and removes duplicate automation
            // ids.
            context
                .WithProperty("is-connected", () => IsConnected)
                .WithProperty("product-support-version", () => ProductSupportVersion)
                .WithProperty("device-title", () => Caption)
                .WithProperty("pcm-needs-update", () => PcmNeedsToBeUpdated)
                .WithProperty("please-upgrade-pcm-message", () => PleaseUpgradePCMSFLSMessage)
                .WithProperty("activity-ids", () => GetAllContainers()
                          .Select(x => x.ActivityUsageViewModel?.Model ?? x.ActivityViewModel?.Model)
                          .WhereNotNull()
                          .Select(u => u.AutomationId)
                          .Distinct()
                          .ToArray());

            // DEV: The lambda statement below is necessary required to ensure the input parameter is considered for command execution.
            // Omitting it will likely result in many hours being spent wondering why there is a mismatch between the assigned Func<Task> and the parameter.
            context
                .WithCommand<string>("open-activity", async input =>
                {
                    // Walks containers in tree order and opens only the first one whose activity
                    // usage has the given automation id. Containers without a usage view model are
                    // never matched, and an unknown id does nothing.
                    foreach (var container in GetAllContainers())
                    {
                        var activityUsage = container.ActivityUsageViewModel?.Model;
                        if (activityUsage != null && input == activityUsage.AutomationId)
                        {
                            container.ActivityUsageViewModel.OpenCommand.Execute(null);
                            break;
                        }
                    }

                })
                .WithCommand<List<string>>("set-serial-with-properties", async (serialInput) =>
                {
                    // The list is read by index as password, serial number and device type, so it
                    // needs at least three entries.
                    await OnSetSerialNumberAsync(serialInput);
                });
        }

        /// <summary>
        /// Reactivates the layout tree whenever the page becomes active again.
        /// </summary>
        protected override async Task OnActivatedAsync()
        {
            await base.OnActivatedAsync();

            if (RootLayoutContainerViewModel != null)
            {
                await RootLayoutContainerViewModel.ActivateAsync();
            }
        }

        /// <summary>
        /// Both the base and the layout tree can refuse inactivation. Returning false keeps the
        /// page active.
        /// </summary>
        protected override async Task<bool> OnInactivatedAsync(bool isPopped)
        {
            var canBeInactivated = await base.OnInactivatedAsync(isPopped);
            if (!canBeInactivated)
            {
                return false;
            }

            if (RootLayoutContainerViewModel != null)
            {
                var canBeFormallyInactivated = await RootLayoutContainerViewModel.InactivateAsync(isPopped);
                if (!canBeFormallyInactivated)
                {
                    // The tree may have inactivated part of itself before refusing, so it is
                    // reactivated to match the page staying active.
                    await RootLayoutContainerViewModel.ActivateAsync(); // Because not deactivated in the end!
                    return false;
                }
            }

            return true;
        }

        private void HandleDeviceRenamed(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(Name));
        }

        /// <summary>
        /// Parameterless overload used by the menu item. The automation command calls the list
        /// overload directly.
        /// </summary>
        private async Task OnSetSerialNumberAsync()
        {
            await OnSetSerialNumberAsync(null);
        }

        /// <summary>
        /// Refreshes the "MachSerVersion" element from the device first, then collects the
        /// password, serial number and device type from the input or from dialogs, and finally
        /// writes the new serial number to the device.
        /// </summary>
        private async Task OnSetSerialNumberAsync(List<string> input = null)
        {
            // The filter keeps every element with that exact name, so the list holds zero or more
            // copies of it.
            var deviceElementNames = Model.Elements
                .Select(deviceElement => deviceElement.Name)
                .Where(deviceElementName => deviceElementName == "MachSerVersion").ToList();
            await Model.UpdateElementsAsync(deviceElementNames, TimeSpan.Zero);

            string password = null, serialNumber = null, deviceType = null;

            // With input, the password, serial number and device type are prefilled from indexes 0
            // to 2. A shorter list makes the indexer throw ArgumentOutOfRangeException.
            if (input != null)
            {
                password = input[0];
                serialNumber = input[1];
                deviceType = input[2];
            }

            // Repeats until the password is verified. Cancelling the password dialog or answering
            // no to a retry returns without changing anything. A new dialog view model is created
            // for each attempt and disposed when the using block exits, including through break.
            while (true)
            {
                using (var passwordDialogViewModel = GetViewModelFactory<SetPasswordDialogViewModel>().CreateViewModel())
                {
                    if (string.IsNullOrEmpty(password))
                    {
                        if (!await DialogServices.ShowDialogAsync(passwordDialogViewModel))
                            return;

                        password = passwordDialogViewModel.Password;
                    }

                    // Verify
                    if (Model.VerifyPassword(password))
                    {
                        break;
                    }

                    if (!await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("InvalidPassword"), Strings.Get("TryPasswordEntryAgain"), MessageBoxIcon.Error))
                        return;

                    // Clearing the password makes the next pass show the dialog. Without it, a
                    // rejected prefilled password would be checked again instead of prompting.
                    password = null;
                }
            }

            var changeSerialNumberDialogViewModel = GetViewModelFactory<ChangeSerialNumberDialogViewModel>().CreateViewModel(Model);
            try
            {
                // A serial number supplied through input skips the dialog, and the device type
                // then comes from input as well.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    if (!await DialogServices.ShowDialogAsync(changeSerialNumberDialogViewModel))
                        return;

                    serialNumber = changeSerialNumberDialogViewModel.SerialNumber;
                    deviceType = changeSerialNumberDialogViewModel.SelectedVersion;
                }

                // 'sale_code' in app.config.json is not the correct one. The correct one is in machine.
                var validSalesCode = Model.GetDeviceElementValue("MachSerSales")?.ToString() ?? Model.Product.SalesCode;

                // Refreshing all properties afterwards lets Caption pick up the new serial number.
                await Model.ChangeSerialNumberAsync(validSalesCode, deviceType, serialNumber);
                NotifyAllPropertiesChanged();
            }
            finally
            {
                // Runs on cancel, on success and on exceptions, so the dialog view model is
                // released on every path.
                changeSerialNumberDialogViewModel?.Dispose();
            }
        }

        /// <summary>
        /// The dialog is prefilled with the current name and given the names of the other devices
        /// on the same site to reject duplicates. This device is excluded, so keeping its own name
        /// is accepted.
        /// </summary>
        private async Task OnRenameDeviceAsync()
        {
            using (var dialogViewModel = GetViewModelFactory<RenameDialogViewModel>().CreateViewModel())
            {
                dialogViewModel.Name = Name;

                var otherDeviceNames = (await _deviceServices
                    .GetDevicesAsync(Model.SiteId))
                    .Where(d => d != Model)
                    .Select(i => i.Name)
                    .ToArray();

                dialogViewModel.Setup("RenameDevice", "ThisNameAlreadyExist", otherDeviceNames);

                if (!await DialogServices.ShowDialogAsync(dialogViewModel))
                    return;

                Model.Rename(dialogViewModel.Name);

                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The ManualDisconnect reason keeps HandleDeviceDisconnected from showing the
        /// lost-connection warning. All devices are deleted before the page is popped.
        /// </summary>
        private async Task OnDisconnectAsync()
        {
            await Model.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
            await Model.PerformFirmwareUpgradeAvailabilityAsync();
            await _deviceServices.DeleteAllDevicesAsync();

            await WorkspaceAreaViewModelManager.PopWorkspaceAreaViewModelAsync(true);
        }

        /// <summary>
        /// Offered only while disconnected, as CanChangeProduct requires. The dialog choice about
        /// discarding sessions is passed to the model.
        /// </summary>
        private async Task OnChangeProduct()
        {
            using (var dialogViewModel = GetViewModelFactory<ChangeProductDialogViewModel>().CreateViewModel(Model))
            {
                dialogViewModel.Setup(Model.Product);

                if (!await DialogServices.ShowDialogAsync(dialogViewModel))
                {
                    return;
                }

                await Model.ChangeProductAsync(dialogViewModel.SelectedProduct, dialogViewModel.DiscardSessions);
            }
        }

        private async Task OnReconnectProduct()
        {
            await Model.ReconnectProductAsync();
        }

        private async Task OnToggleExclusivemode()
        {
            await Model.RequestExclusiveModeAsync(!Model.IsInExclusiveMode);
        }

        private bool CanChangeProduct()
        {
            return !IsConnected;
        }

        private bool CanReconnectProduct()
        {
            return true;
        }

        private async Task OnOpenSimulatorHMIAsync()
        {
            await Model.Simulator.OpenVirtualHMIWindowAsync();
        }

        /// <summary>
        /// Ends silently if the definition dialog is cancelled, if the read returns null, or if no
        /// file name is chosen. Otherwise the contract is saved to the chosen file, and the dialog
        /// view model is disposed in every case.
        /// </summary>
        private async Task OnReadRawDumpFromDevice()
        {
            var dialogViewModel = GetViewModelFactory<SelectDeviceRawDumpDefinitionDialogViewModel>().CreateViewModel(Model);

            DeviceRawDumpContract rawDumpContract;

            try
            {
                if (!await DialogServices.ShowDialogAsync(dialogViewModel))
                {
                    return;
                }

                rawDumpContract = await Model.ReadRawDumpAsync(dialogViewModel.SelectedRawDumpDefinition);
                if (rawDumpContract == null)
                {
                    return;
                }

                var filename = await DialogServices.ShowSaveFileDialogAsync("Dump files (*.dmp.json)|*.dmp.json", "save-raw-dump-file"); 
                if (filename == null)
                {
                    return;
                }

                _versioningServices.SaveContract(rawDumpContract, filename);
            }
            finally
            {
                dialogViewModel?.Dispose();
            }
        }

        /// <summary>
        /// Only the first selected file is used. Any exception from loading or writing is shown in
        /// an error box instead of propagating to the menu.
        /// </summary>
        private async Task OnWriteRawDumpToDevice()
        {
            try
            {
                var filenames = await DialogServices.ShowOpenFileDialogAsync("Dump files (*.dmp.json)|*.dmp.json", "load-raw-dump-file");
                if (filenames == null || filenames.IsEmpty())
                {
                    return;
                }

                var rawDumpContract = _versioningServices.LoadContract<DeviceRawDumpContract>(filenames.First());
                await Model.WriteRawDumpAsync(rawDumpContract);

                await DialogServices.ShowOkMessageBoxAsync(Strings.Get("Success"), "Raw dump successfully written to the device.", MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                await DialogServices.ShowOkMessageBoxAsync("Failed to write raw dump to the device.", ex.Message, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens a separate child window titled with the device name.
        /// </summary>
        private void OnOpenDumpView()
        {
            var viewModel = GetViewModelFactory<DeviceDumpViewModel>().CreateViewModel(Model);
            _windowServices.OpenChildWindow(viewModel, "Dump View: " + Name);
        }

        private async Task OnSaveRawDumpToLogs()
        {
            await Model.SaveRawDumpToLogsAsync();
        }

        /// <summary>
        /// Serializes the device's contract to JSON and writes it to the debug log.
        /// </summary>
        private void OnPrintToConsole()
        {
            var json = JsonHelper.ToJson(Model.ToContract());
            LogDebug(json);
        }

        private async Task OnOpenInFileExplorer()
        {
            _deviceServices.OpenDeviceFolderInFileExplorer(Model);
        }

        /// <summary>
        /// Sets the model's SerialNumber to null, so Caption then ends in " - ".
        /// </summary>
        private async Task OnClearLocalSerialNumber()
        {
            Model.SerialNumber = null;
        }

        /// <summary>
        /// Raises the event named in the dialog against the chosen target, but only if the dialog
        /// is confirmed.
        /// </summary>
        private async Task OnRaiseEventAsync()
        {
            using (var dialogViewModel = GetViewModelFactory<RaiseEventDialogViewModel>().CreateViewModel(Model))
            {
                if (!await DialogServices.ShowDialogAsync(dialogViewModel))
                {
                    return;
                }

                await Model.RaiseEventAsync(dialogViewModel.EventName, dialogViewModel.Target);
            }
        }

        private void OnSimulatorChanged()
        {
            MenuViewModel.Update();
        }

        /// <summary>
        /// The handler is removed before being added, so repeated connect events do not stack
        /// duplicate adapter handlers. Removing a handler that is not attached does nothing.
        /// </summary>
        private void HandleDeviceConnected(object sender, EventArgs e)
        {
            if (Model.AdapterDevice != null)
            {
                Model.AdapterDevice.Connected -= HandleAdapterDeviceConnected;
                Model.AdapterDevice.Connected += HandleAdapterDeviceConnected;
            }
            
            InvokeOnUIThread(() =>
            {
                MenuViewModel.Update();
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();
            });
        }

        /// <summary>
        /// Uses the same remove-then-add pattern for the adapter's Disconnected event.
        /// </summary>
        private void HandleDeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            if (Model.AdapterDevice != null)
            {
                Model.AdapterDevice.Disconnected -= HandleAdapterDeviceDisconnected;
                Model.AdapterDevice.Disconnected += HandleAdapterDeviceDisconnected;
            }

            InvokeOnUIThread(async () =>
            {
                MenuViewModel.Update();
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();

                // Only a lost connection shows a warning. A manual disconnect updates the page
                // silently.
                if (e.Reason == DeviceDisconnectionReason.DeviceConnectionLost)
                {
                    // Clears the main window's loading indicator before the modal warning appears.
                    IsLoading = false;
                    await DialogServices.ShowOkMessageBoxAsync(Strings.Format("DisconnectedFromDevice", Name), 
                        Strings.Get("TheConnectionToTheDeviceWasLost"), MessageBoxIcon.Warning);
                }
            });
        }

        /// <summary>
        /// Adapter connection changes affect IsAdapterDeviceAvailable and PcmNeedsToBeUpdated, so
        /// all properties and commands are refreshed.
        /// </summary>
        private void HandleAdapterDeviceConnected(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();
            });
        }

        private void HandleAdapterDeviceDisconnected(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();
            });
        }

        /// <summary>
        /// Exclusive mode changes refresh the menu, properties and commands the same way a
        /// connection change does.
        /// </summary>
        private void HandleExclusiveModeChanged(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                MenuViewModel.Update();
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();
            });
        }

        /// <summary>
        /// Refreshes the menu and bindings, then disposes the old layout tree. Bindings are
        /// notified of the null root before a new tree is built from the new product's layout, with
        /// a 100 ms pause before each of the two steps.
        /// </summary>
        private void HandleProductChanged(object sender, EventArgs e)
        {
            InvokeOnUIThread(async() =>
            {
                MenuViewModel.Update();
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();

                RootLayoutContainerViewModel?.Dispose();
                RootLayoutContainerViewModel = null;
                
                await Task.Delay(100);
                NotifyPropertyChanged(nameof(RootLayoutContainerViewModel));

                await Task.Delay(100);
                await InitializeLayout();
            });
        }

        /// <summary>
        /// Refreshes menu, properties and commands after a firmware installation, since update
        /// flags such as PcmNeedsToBeUpdated may change.
        /// </summary>
        private void HandleFirmwareInstallationCompleted(object sender, EventArgs e)
        {
            InvokeOnUIThread(async () =>
            {
                MenuViewModel.Update();
                NotifyAllPropertiesChanged();
                Commands.NotifyAll();
            });
        }

        /// <summary>
        /// Only the model's snapshotted values are refreshed here. Menu, properties and commands
        /// are left unchanged.
        /// </summary>
        private void HandleFactoryResetCompleted(object sender, EventArgs e)
        {
            InvokeOnUIThread(async () =>
            {
                // This is required to reset the caching recording for the RDR as the corresponding record begin, end, count and capacity values equals zero.
                await Model.UpdateSnapshottedValuesAsync();
            });
        }

        /// <summary>
        /// Rebuilds the whole menu, because OnConfigureMenuAsync reads the simulator setting only
        /// while building.
        /// </summary>
        private void HandleSimulatorSettingsChanged(object sender, EventArgs e)
        {
            InvokeOnUIThread(async () =>
            {
                await SetupMenuAsync();
            });
        }

        /// <summary>
        /// Flattens the layout tree depth-first, parent before children. For a root with children A
        /// (holding A1) and B, the order is root, A, A1, B. It is empty when no root exists.
        /// </summary>
        private IEnumerable<ProductLayoutContainerViewModel> GetAllContainers()
        {
            var containers = new List<ProductLayoutContainerViewModel>();
            AddContainerAndChildren(RootLayoutContainerViewModel, ref containers);

            return containers;
        }
        
        /// <summary>
        /// A null container, such as a missing root, adds nothing and ends that branch of the
        /// recursion.
        /// </summary>
        private static void AddContainerAndChildren(ProductLayoutContainerViewModel containerViewModel, ref List<ProductLayoutContainerViewModel> containers)
        {
            if (containerViewModel == null)
            {
                return;
            }

            containers.Add(containerViewModel);

            foreach (var child in containerViewModel.ChildContainersViewModels)
            {
                AddContainerAndChildren(child, ref containers);
            }
        }
    }
}
