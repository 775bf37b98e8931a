/*
 * Runs the firmware-change wizard page where the user picks the package to install on the
 * connected device. A synchronizable collection loads the packages for the device's product and
 * keeps those usable for upgrades whose conditions pass. It then refreshes the device elements
 * those packages reference and wraps each package in a list view model flagged for availability
 * and notification. OnReadyAsync runs that sync and preselects the first entry; each non-null
 * selection copies its package into the wizard context and raises change notices for the
 * navigation and warning properties. Browsing or the automation command imports a package file,
 * resyncs the list and selects the import; next-page routing depends on adapter presence and
 * dual-cable connection.
 */
namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Jaltelio.DST.Automation;
    using Jaltelio.DST.Commands;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Firmware;
    using Jaltelio.DST.Framework.Services;
    using Jaltelio.DST.Framework.UI.ViewModels;
    using Jaltelio.DST.Help;
    using Jaltelio.DST.IO;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Logging;
    using Jaltelio.DST.Presentation.ViewModels.Wizard;
    using Jaltelio.DST.Presentation.ViewModels;
    using Jaltelio.DST.Presentation.ViewServices;
    using ICommand = Jaltelio.DST.Commands.ICommand;

    [Export]
    public class SelectFirmwarePackagePageViewModel : WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>
    {
        private HelpInfo _helpInfo;
        /// <summary>
        /// Rebuilt by SynchronizeAsync from the two delegates passed in the constructor; it is the
        /// one source for the visible list, selection lookups and automation package ids.
        /// </summary>
        private readonly ISynchronizableViewModelCollection<FirmwarePackageListViewModel> _firmwarePackageListViewModels;
        /// <summary>
        /// Null until OnReadyAsync or an import selects something; set it through the property so
        /// the change callback runs.
        /// </summary>
        private FirmwarePackageListViewModel _selectedFirmwarePackageListViewModel;

        [Import(true)]
        private readonly IFirmwareServices _firmwareServices;

        [Import(true)]
        private readonly IDeviceServices _deviceServices;

        [Import(true)]
        private readonly IHelpServices _helpServices;

        /// <summary>
        /// Open-file dialog filter in description|pattern form, so only .dfp files are offered.
        /// </summary>
        private readonly string _fileFilter = "DST Firmware Packages (*.dfp)|*.dfp";

        public SelectFirmwarePackagePageViewModel()
        {
            // Back and Finish are off, so the page is left only by Close or by Next once
            // CanMoveNext allows it.
            this.IsFinishAvailable = false;
            this.IsCloseAvailable = true;
            this.IsBackAvailable = false;

            // The browse command binds to the parameterless overload, which takes the interactive
            // path with the file dialog and confirmations.
            this.BrowseCommand = this.Commands.CreateAsyncCommand("browse-for-firmware", this.OnBrowseForFirmwareAsync);
            this.LoadHelpCommand = this.Commands.CreateAsyncCommand("load-help", this.LoadHelpAsync);

            // The first delegate returns the package models and the second maps each model to its
            // list view model; SynchronizeAsync calls them in that order.
            _firmwarePackageListViewModels = this.GetSynchronizableViewModelCollectionFactory<FirmwarePackageListViewModel>()
                .CreateCollection<IFirmwarePackage>(
                    async () =>
                    {
                        var productId = this.WizardViewModel.Device.Product.Meta.Id;

                        // Shared by reference across every EvaluateConditions call in the filter
                        // and not read afterwards here.
                        var errorMessage = string.Empty;

                        var compatibleFirmwarePackages = _firmwareServices.GetFirmwarePackagesForProduct(productId)
                            .Where(p =>
                            {
                                // Packages rejected by IsSoftwarePackage are dropped. On a
                                // simulator, conditions are skipped and every remaining package is
                                // kept. On real hardware, a package with conditions stays only if
                                // they evaluate to exactly true.
                                if (IsSoftwarePackage(p))
                                {
                                    if (!this.WizardViewModel.Device.IsConnectedToSimulator && p.Conditions.Any())
                                    {
                                        return this.WizardViewModel.Device.EvaluateConditions(p.Conditions, ref errorMessage) == true;
                                    }

                                    return true;
                                }

                                return false;
                            })
                            .ToArray();

                        // Flattens the element names referenced by all kept packages into one
                        // array, without removing duplicates, so the device is refreshed in a
                        // single call.
                        var referencedDeviceElementNames = compatibleFirmwarePackages
                            .SelectMany(p => p.GetReferencedDeviceElementNames())
                            .ToArray();

                        // Refreshes the referenced elements once for the whole list, before the
                        // per-item delegate evaluates notification conditions against the device.
                        await this.WizardViewModel.Device.UpdateElementsAsync(
                            referencedDeviceElementNames,
                            TimeSpan.Zero,
                            false);

                        return compatibleFirmwarePackages;
                    },
                    async firmwarePackage =>
                    {
                        // Defaults: listed as available and without a notification.
                        var isAvailable = true;
                        var shouldNotify = false;

                        // If a package names a raw dump definition the product does not define, it
                        // is still listed but marked unavailable. CanMoveNext then rejects it and
                        // the warning shows. A null RawConfiguration or a null name skips the
                        // check.
                        if (firmwarePackage.RawConfiguration?.DumpDefinitionName != null &&
                            !this.WizardViewModel.Device.Product.RawDumpDefinitions.Any(d => d.Name == firmwarePackage.RawConfiguration.DumpDefinitionName))
                        {
                            isAvailable = false;
                            this.LogInfo($@"The firmware package: ""{firmwarePackage.Name}"" references a raw dump definition named ""{firmwarePackage.RawConfiguration.DumpDefinitionName}"".");
                        }

                        // Notification conditions are evaluated only for available packages, so an
                        // unavailable package never notifies.
                        if (isAvailable && firmwarePackage.NotificationConditions.Any())
                        {
                            if(this.WizardViewModel.Device.EvaluateConditions(firmwarePackage.NotificationConditions) == true)
                            {
                                shouldNotify = true;
                                this.LogInfo("Should notify about new firmware");
                            }
                        }

                        return this.GetViewModelFactory<FirmwarePackageListViewModel>().CreateViewModel(firmwarePackage, vm => vm.SetVariables(isAvailable, shouldNotify));
                    });
        }

        protected override void OnCreated()
        {
            // Checked once at creation, using the same help topic that LoadHelpAsync loads.
            this.HasHelp = _helpServices.HasHelp("default", "SoftwareUpdateDialog/add-software.hlp");
        }

        public override string Title => this.Strings.Get("SelectSoftwarePackage");

        /// <summary>
        /// Incompatibility wins over the running check. For example, an unavailable package on a
        /// running device shows only the incompatibility text plus the support line. With neither
        /// condition, the result is an empty string.
        /// </summary>
        public string PackageWarningMessage
        {
            get
            {
                if (_selectedFirmwarePackageListViewModel != null && !_selectedFirmwarePackageListViewModel.IsAvailable)
                {
                    var message = this.Strings.Get("TheSelectedSoftwarePackageIsNotCompatibleWithTheConnectedDevice");

                    var contactSupportText = this.Strings.Get("ContactSupport");

                    return message + ".\n" + contactSupportText;
                }

                if (this.IsDeviceRunning)
                {
                    return this.Strings.Get("SoftwareCanNotBeInstalledWhileMachineIsRunning");
                }

                return string.Empty;
            }
        }

        public string ImportFailedMessage { get; set; }

        public override bool CanMoveNext
        {
            get
            {
                // A null selection yields false, so Next stays disabled until something available
                // is chosen and the drive is idle.
                return (this.SelectedFirmwarePackageListViewModel?.IsAvailable ?? false) && !this.IsDeviceRunning;
            }
        }

        private bool IsDeviceRunning
        {
            get
            {
                // Waits synchronously on the asynchronous drive query, and does so on every read
                // of any getter that uses it.
                return this.Device.IsDriveRunning().Result;
            }
        }

        private IDevice Device => this.WizardViewModel.Device;

        public IEnumerable<FirmwarePackageListViewModel> FirmwarePackageListViewModels => _firmwarePackageListViewModels;

        /// <summary>
        /// Unlike PackageWarningMessage, the running-device warning appears here only while a
        /// package is selected.
        /// </summary>
        public bool IsSelectedFirmwareCompatibilityWarningVisible =>
            _selectedFirmwarePackageListViewModel != null &&
                (!_selectedFirmwarePackageListViewModel.IsAvailable || this.IsDeviceRunning);

        public FirmwarePackageListViewModel SelectedFirmwarePackageListViewModel
        {
            get => _selectedFirmwarePackageListViewModel;
            set => this.SetPropertyBackingField(ref _selectedFirmwarePackageListViewModel, value, this.OnSelectedFirmwarePackageListViewModelChanged);
        }

        public ICommand BrowseCommand { get; }

        public ICommand LoadHelpCommand { get; }

        public bool HasHelp { get; private set; }

        public HelpInfo HelpInfo
        {
            get => _helpInfo;
            set => this.SetPropertyBackingField(ref _helpInfo, value);
        }

        /// <summary>
        /// A package with no factory-reset section counts as a software package; otherwise its
        /// usage flags must include Upgrade. For example, a package with Usage of Upgrade plus
        /// other flags passes, while one without Upgrade is rejected.
        /// </summary>
        private static bool IsSoftwarePackage(IFirmwarePackage firmwarePackage)
        {
            if (firmwarePackage == null)
            {
                throw new ArgumentNullException("FirmwarePackage is null.");
            }


            if (firmwarePackage.FactoryReset == null)
            {
                return true;
            }
            else
            {
                return (firmwarePackage.FactoryReset.Usage.HasFlag(FactoryResetUsage.Upgrade));
            }
        }

        /// <summary>
        /// Plain devices go straight to the options page. Adapter setups must also pass the
        /// dual-cable check, or they are routed to the dual-PCM warning page first.
        /// </summary>
        public override Type GetNextPageViewModelType()
        {
            var device = this.WizardViewModel.Device;
            
            // If we are not on an adapter, and there are no external adapter devices, move on
            if (!device.IsAdapter && device.AdapterDevice == null) return typeof(FirmwareFileOptionsPageViewModel);

            if (!_deviceServices.IsPcmConnectedWithDualCables(this.WizardViewModel.Device))
            {
                this.LogWarning("Insufficient USBs connected to PCM.");
                return typeof(FirmwareFileDualPcmWarningPageViewModel);
            }

            return typeof(FirmwareFileOptionsPageViewModel);
        }

        /// <summary>
        /// Before leaving the page in an adapter setup, refreshes the adapter's USBCable element;
        /// plain devices proceed without any device call.
        /// </summary>
        protected override async Task<bool> OnNextAsync()
        {
            var device = this.WizardViewModel.Device;

            // If we are not on an adapter, and there are no external adapter devices, move on
            if (!device.IsAdapter && device.AdapterDevice == null) return true;

            // For a device that is not itself an adapter, the work moves to its attached adapter
            // device.
            if (!device.IsAdapter)
            {
                this.LogInfo("Dual USBs connected to PCM.");
                device = device.AdapterDevice;
            }

            // Keeps only names equal to "USBCable", so the update gets one entry per matching
            // element, or an empty list if there is none.
            var deviceElementNames = device.Elements.Select(deviceElement => deviceElement.Name).Where(deviceElementName => deviceElementName == "USBCable").ToList();
            await device.UpdateElementsAsync(deviceElementNames, TimeSpan.Zero, false);
            return true;
        }

        private async Task LoadHelpAsync()
        {
            this.HelpInfo = await _helpServices.LoadHelpAsync("default", "SoftwareUpdateDialog/add-software.hlp");
        }

        /// <summary>
        /// The list is synced before the selection is made, so the first entry exists. If the list
        /// is empty, the selection is null and the change callback does nothing.
        /// </summary>
        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            var stopwatch = Stopwatch.StartNew();

            await _firmwarePackageListViewModels.SynchronizeAsync();

            this.LogDebug($@"Total time required for sync: {stopwatch.ElapsedMilliseconds}ms");

            this.SelectedFirmwarePackageListViewModel = _firmwarePackageListViewModels?.FirstOrDefault();

            // The header shows alerts for the wizard's device, limited to the
            // firmware-upgrade-available alert.
            var alertsVm = this.GetViewModelFactory<AlertsViewModel>().CreateViewModel(this.WizardViewModel.Device);
            alertsVm.EnabledAlerts = new[] { Alert.FirmwareUpgradeAvailable };
            this.CustomHeaderContent = alertsVm;
        }

        protected override Task<string> GetAutomationContextPathAsync()
        {
            // Builds a path of the form automationId.select-firmware-package-page.deviceId, for
            // example a.select-firmware-package-page.d1 for automation id a and device id d1.
            return Task.FromResult($"{this.WizardViewModel.ActivityViewModel.Model.AutomationId}.select-firmware-package-page.{this.WizardViewModel.Device.Id}");
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            // Each property is a lambda, so values are read when automation queries them, not when
            // the context is set up.
            context.WithProperty("firmware-package-ids", () => _firmwarePackageListViewModels.Select(vm => vm.Model.Id).ToArray())
                .WithProperty("incompatible-package", () => this.PackageWarningMessage)
                .WithProperty("import-failed", () => this.ImportFailedMessage)
                .WithProperty("selected-firwmare-package", () => this.SelectedFirmwarePackageListViewModel.Model.DisplayName);

            // Selects by package id, going through the property so the wizard context and
            // notifications update; an unknown id logs an error and returns false.
            context.WithCommand("select-firmware-package", async (string firmwarePackageId) =>
            {
                var sel = _firmwarePackageListViewModels.FirstOrDefault(vm => vm.Model.Id == firmwarePackageId);

                if (sel == null)
                {
                    this.LogError($@"Unable to find firmware package with id: ""{firmwarePackageId}"".");
                    return false;
                }

                this.SelectedFirmwarePackageListViewModel = sel;

                return true;
            });

            // Passing a path skips the file dialog and the unsigned-package confirmation; the
            // command returns true even when the file is missing or the import fails.
            context.WithCommand("add-package-as-user", async (string filePath) =>
            {
                await this.OnBrowseForFirmwareAsync(filePath);

                return true;
            });
        }

        private async Task OnBrowseForFirmwareAsync()
        {
            await OnBrowseForFirmwareAsync("");
        }

        private async Task OnBrowseForFirmwareAsync(string filePath= "")
        {
            // An empty path means interactive use, with a file dialog and a confirmation prompt; a
            // given path means automation, with neither.
            bool showYesNoDialogs = string.IsNullOrEmpty(filePath);
            if (showYesNoDialogs)
            {
                var selectedFileNames = await this.DialogServices.ShowOpenFileDialogAsync(_fileFilter, "select-firmware");

                // Takes the first chosen file; if nothing was chosen, this is null and the method
                // returns.
                filePath = selectedFileNames.OrEmpty().FirstOrDefault();

                if (filePath == null)
                {
                    return;
                }
            }

            var file = FileHelper.Get(filePath);

            // A path to a file that does not exist ends the method without any message.
            if (!file.Exists) return;

            Jaltelio.DST.Framework.Firmware.IFirmwarePackage firmwarePackage = null;

            // The wait cursor is cleared in the finally block on every exit path from the try.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Obtain Yes/No from user when package is unsigned or uses deprecated algorithms
                // but do not return to dialog upon cancellation
                Func<Task<bool>> confirmationFn = null;
                // In automation the confirmation function stays null and is passed to the import
                // as such.
                if (showYesNoDialogs)
                {
                    confirmationFn = () => this.DialogServices.ShowYesNoMessageBoxAsync(this.Strings.Get("Warning"), this.Strings.Get("UnsignedPackage") + "\n\n" + this.Strings.Get("Proceed"), MessageBoxIcon.Warning);
                }
                // The compatibility predicate accepts a package only when its compatible product
                // ids include the connected device's product id.
                firmwarePackage = await _firmwareServices.ImportFirmwarePackageAsync(file.FullName, fp => fp.CompatibleProductIds.Contains(this.WizardViewModel.Device.Product.Meta.Id), confirmationFn);

                // A package whose factory-reset usage excludes Upgrade is reported as Invalid by
                // the same catch block as other import failures.
                if (!IsSoftwarePackage(firmwarePackage))
                {
                    throw new FirmwareImportFailedException(FirmwareImportFailure.Invalid);
                }
            }
            catch (FirmwareImportFailedException ex)
            {
                this.LogError("Failed to import firmware package.");

                // Maps each failure kind to a localized message that includes the file name;
                // unlisted kinds fall back to the unknown-error text.
                switch (ex.Failure)
                {
                    case Framework.Firmware.FirmwareImportFailure.Duplicate:
                        this.ImportFailedMessage = this.Strings.Format(
                            "TheSoftwarePackageAlreadyExists", file.Name);
                        break;
                    case Framework.Firmware.FirmwareImportFailure.UnableToUnpack:
                        this.ImportFailedMessage = this.Strings.Format(
                            "UnableToUnpackSoftwarePackage", file.Name);
                        break;
                    case Framework.Firmware.FirmwareImportFailure.Invalid:
                        this.ImportFailedMessage = this.Strings.Format(
                            "SoftwarePackageIsInvalid", file.Name);
                        break;
                    case Framework.Firmware.FirmwareImportFailure.IncompatibleVersion:
                        // The version message shows the minimum version taken from the current
                        // firmware package, not from the file being imported.
                        var currentPkg = _firmwareServices.GetCurrentFirmwarePackage();
                        this.ImportFailedMessage = this.Strings.Format(
                            "MinimumDSTVersion", file.Name, currentPkg.MinimumDSTversion);
                        break;
                    case Framework.Firmware.FirmwareImportFailure.InvalidPublisherCertificate:
                        this.ImportFailedMessage = this.Strings.Format(
                        "InvalidPublisherCert", file.Name);
                        break;
                    default:
                        this.ImportFailedMessage = this.Strings.Format(
                            "UnknownError", file.Name);
                        break;
                }
                // Appends any detail lines as bullets. For example, messages a and b add "\n\n   *
                // a\n   * b\n\n" to the text.
                if(ex.Messages.Any())
                {
                    this.ImportFailedMessage += "\n\n";
                    foreach(var msg in ex.Messages)
                    {
                        this.ImportFailedMessage += "   * " + msg + "\n";
                    }
                    this.ImportFailedMessage += "\n";
                }

                // The error box is shown on the automation path too, not only after an interactive
                // browse.
                await this.DialogServices.ShowOkMessageBoxAsync(
                    this.Strings.Get("FailedToImportSoftwarePackage"),
                    this.ImportFailedMessage,
                    MessageBoxIcon.Error);

                return;
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the import with only a log entry and no message box.
                this.LogInfo("Imported firmware package was canceled by user.");
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            this.LogInfo($@"Imported firmware package: ""{firmwarePackage.Name}"".");

            // Resyncs so the new package appears, then finds it by comparing Model references. If
            // the list filter drops the package, nothing is found and the current selection stays.
            await _firmwarePackageListViewModels.SynchronizeAsync();

            var vm = _firmwarePackageListViewModels.FirstOrDefault(item => item.Model == firmwarePackage);

            if (vm != null)
            {
                this.SelectedFirmwarePackageListViewModel = vm;
            }
        }

        /// <summary>
        /// A null selection leaves the wizard context's package and the dependent notifications
        /// untouched; a non-null one updates the context first, then notifies CanMoveNext and both
        /// warning properties.
        /// </summary>
        private void OnSelectedFirmwarePackageListViewModelChanged()
        {
            if (this.SelectedFirmwarePackageListViewModel != null)
            {
                this.Model.FirmwarePackage = this.SelectedFirmwarePackageListViewModel.Model;
                this.NotifyPropertyChanged(nameof(this.CanMoveNext));
                this.NotifyPropertyChanged(nameof(this.IsSelectedFirmwareCompatibilityWarningVisible));
                this.NotifyPropertyChanged(nameof(this.PackageWarningMessage));
            }
        }
    }
}
