/*
 * Drives the application's main window through its view models, with no window shown. StartAsync
 * builds a container from the application scan and puts the Dialogs proxy in place of
 * IDialogServices. It then initialises content, languages, help and the services, and waits until
 * the My Sites page is current. Each test moves between pages through the main window, through
 * page commands, or through automation commands that RunAsync finds by context path and name.
 * Dialogs are answered from the Answer, YesNo and FilePath values set before the action that asks.
 * Asynchronous results are polled with WaitUntil, and files the application writes are read with
 * ReadWritten.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Application;
using Jaltelio.DST.Application.Environment;
using Jaltelio.DST.Application.ViewModels;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Simulator;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Help;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Settings;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class ApplicationPagesTests
    {
        // Stands in for the main window's dialog services: answers dialogs and message boxes as the test's user would.
        // (A proxy, so that no class names the WPF window of IDialogServices.ShowOkMessageBoxAsync.)
        private class Dialogs : RealProxy
        {
            /// <summary>
            /// Building the proxy for IDialogServices makes GetTransparentProxy return an object
            /// that can be cast to that interface. Every call on it comes to Invoke as a message.
            /// </summary>
            public Dialogs()
                : base(typeof(IDialogServices))
            {
            }

            /// <summary>
            /// Receives each dialog shown through ShowDialogAsync once its view model is ready; the
            /// bool it returns becomes the dialog's result. A test sets it before any action that
            /// opens a dialog.
            /// </summary>
            public Func<IDialogViewModel, Task<bool>> Answer { get; set; }

            /// <summary>
            /// The answer to both yes/no and ok/cancel message boxes.
            /// </summary>
            public bool YesNo { get; set; } = true;

            /// <summary>
            /// Returned by the save-file dialog, and by the open-file dialog as a one-element list.
            /// </summary>
            public string FilePath { get; set; }

            // Title and text of the message boxes shown; a yes/no/cancel question is answered "cancel".
            public List<string> Messages { get; } = new List<string>();

            public override IMessage Invoke(IMessage message)
            {
                // The method name picks the answer, and the result object must fit that method's
                // return type. Methods not listed get a completed Task.
                var call = (IMethodCallMessage)message;
                object result;
                switch (call.MethodName)
                {
                    case "ShowDialogAsync":
                        result = this.AnswerAsync((IDialogViewModel)call.Args[0]);
                        break;
                    case "ShowYesNoMessageBoxAsync":
                    case "ShowOkCancelMessageBoxAsync":
                        // The string arguments are joined with a bar. For example, a box titled
                        // Failed to connect to device with the text The product is not responding
                        // is recorded as Failed to connect to device|The product is not
                        // responding.
                        this.Messages.Add(string.Join("|", call.Args.OfType<string>()));
                        result = Task.FromResult(this.YesNo);
                        break;
                    case "ShowOkMessageBoxAsync":
                        this.Messages.Add(string.Join("|", call.Args.OfType<string>()));
                        result = Task.CompletedTask;
                        break;
                    case "ShowYesNoCancelMessageBoxAsync":
                        this.Messages.Add(string.Join("|", call.Args.OfType<string>()));
                        // A null bool? is how a cancelled yes/no/cancel question is returned.
                        result = Task.FromResult<bool?>(null);
                        break;
                    case "ShowSaveFileDialogAsync":
                        result = Task.FromResult(this.FilePath);
                        break;
                    case "ShowOpenFileDialogAsync":
                        result = Task.FromResult<IEnumerable<string>>(new[] { this.FilePath });
                        break;
                    default:
                        result = Task.CompletedTask;
                        break;
                }

                // The ReturnMessage carries the result with no out arguments, and the call's own
                // logical call context.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            private async Task<bool> AnswerAsync(IDialogViewModel viewModel)
            {
                // Waits for the dialog view model's readiness, so that the Answer delegate finds
                // its form properties populated; every dialog view model must derive from
                // ViewModelBase for this cast.
                await ((ViewModelBase)viewModel).IsReadyAsync;
                return await this.Answer(viewModel);
            }
        }

        private static async Task<(IContainer container, MainWindowViewModel mainWindow, Dialogs dialogs)> StartAsync(string userDataRoot)
        {
            var dialogs = new Dialogs();
            var builder = new ContainerBuilder();
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            // Registered after the catalog, so this instance replaces the scanned dialog services:
            // in Autofac, the last registration of a service is the default.
            builder.RegisterInstance((IDialogServices)dialogs.GetTransparentProxy());
            var container = builder.Build();

            var contentServices = container.Resolve<IContentServices>();
            contentServices.Initialize(CommonServicesTests.FindContent());
            // Points user-data-root at the test's own folder, so each test starts from its own
            // sites, devices and files.
            container.Resolve<IEnvironmentServices>().RegisterPath("user-data-root", userDataRoot);
            container.Resolve<ILanguageServices>().Initialize(typeof(LanguageStrings), contentServices.GetContentDirectory("Languages"));
            container.Resolve<IHelpServices>().RegisterHelpContext("default", contentServices.GetContentDirectory("Help"));
            // The services are initialised one after another, and all of them before the main
            // window is resolved.
            await container.Resolve<IProductServices>().InitializeAsync();
            await container.Resolve<ISiteServices>().InitializeAsync();
            await container.Resolve<IActivityServices>().InitializeAsync();
            await container.Resolve<IFirmwareServices>().InitializeAsync();
            await container.Resolve<ISimulationServices>().InitializeAsync();

            var mainWindow = container.Resolve<MainWindowViewModel>();
            await mainWindow.IsReadyAsync;
            // Startup ends on the My Sites page; CurrentAsync then waits for that page's own
            // readiness as well.
            await WaitUntil(() => mainWindow.CurrentWorkspaceAreaViewModel is MySitesWorkspaceAreaViewModel);
            await CurrentAsync<MySitesWorkspaceAreaViewModel>(mainWindow);
            return (container, mainWindow, dialogs);
        }

        private static async Task<T> CurrentAsync<T>(MainWindowViewModel mainWindow)
        {
            // Fails the test when the current page is of another type. The cast goes through
            // object because T has no constraint.
            var page = Assert.IsType<T>(mainWindow.CurrentWorkspaceAreaViewModel);
            await ((ViewModelBase)(object)page).IsReadyAsync;
            return page;
        }

        private static string ReadWritten(string path)
        {
            try
            {
                // A file that is missing, or still held open by its writer, reads as an empty
                // string, so a polling condition simply stays false.
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// By default, 300 tries 10 ms apart (about three seconds). The condition is asserted once
        /// more at the end, so a timeout fails the test.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition, int tries = 300)
        {
            for (var i = 0; i < tries && !condition(); i++)
                await Task.Delay(10);

            Assert.True(condition());
        }

        private static Task<JToken> RunAsync(IContainer container, string contextPath, string command, JToken input = null)
        {
            // Finds the automation context by path, for example site-page.<site id>, then the
            // command by name, and runs it with the optional JSON input.
            return container.Resolve<IAutomationServices>().GetContext(contextPath).GetCommand(command).ExecuteAsync(input);
        }

        // The connect dialog's user chooses a product and whether it is simulated.
        private static ConnectDeviceDialogViewModel ChooseProduct(IDialogViewModel viewModel, string productId, bool isSimulated)
        {
            var connect = (ConnectDeviceDialogViewModel)viewModel;
            // The product field is the only form property in the product category. Its value
            // becomes the option whose product id matches, and Single fails when no option has
            // that id, or more than one does.
            var product = connect.AllFormPropertyViewModels.Single(p => p.Model.Category == "product");
            product.Value = product.Model.Options.Cast<SelectableOption<IProductMeta>>().Single(o => o.Value.Id == productId);
            connect.IsSimulated = isSimulated;
            return connect;
        }

        private static string NewFolder()
        {
            // Each call makes a unique temporary folder; the Guid's N format is 32 hex digits
            // without hyphens.
            var folder = Path.Combine(Path.GetTempPath(), "dst-pages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // J11, J17, J24, J25, J28: the connect dialog connects a simulated product and lands on its device page (an activity's
        // help loads); the site page lists it, and the PCM connected through it among its adapters; an activity opens as a
        // page; disconnecting leaves the device page and takes the PCM along.
        [Fact]
        public async Task ConnectingASimulatedProductLandsOnItsDevicePage()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            dialogs.Answer = async viewModel =>
            {
                // The dialog's own connection method must be simulated before it is confirmed.
                Assert.True(ChooseProduct(viewModel, "concertor_6020", true).CreateConnectionMethod().IsSimulated);
                return true;
            };

            Assert.True(await mainWindow.ConnectToDeviceAsync());

            var devicePage = await CurrentAsync<DeviceWorkspaceAreaViewModel>(mainWindow);
            Assert.True(devicePage.IsConnected);
            Assert.Equal("concertor_6020", devicePage.Model.Product.Meta.Id);
            Assert.NotNull(devicePage.RootLayoutContainerViewModel);
            var adapter = devicePage.Model.AdapterDevice;
            // The simulated concertor is reached through a pcm_001 adapter, which the site page
            // must list as well.
            Assert.Equal("pcm_001", adapter.Product.Id);

            // Flattens the layout view models depth-first, parent before children.
            IEnumerable<ProductLayoutContainerViewModel> All(ProductLayoutContainerViewModel c) => new[] { c }.Concat(c.ChildContainersViewModels.SelectMany(All));
            // The first container holding a usage in Page mode; ?. skips containers without a
            // usage.
            var usage = All(devicePage.RootLayoutContainerViewModel).Select(c => c.ActivityUsageViewModel).FirstOrDefault(u => u?.Model.Mode == ActivityMode.Page);
            Assert.NotNull(usage);
            var helped = All(devicePage.RootLayoutContainerViewModel).First(c => c.HasHelp);
            helped.LoadHelpCommand.Execute(null);
            // Help loads asynchronously. Comparing with true turns a missing HelpInfo into false
            // instead of throwing.
            await WaitUntil(() => helped.HelpInfo?.Content.Contains("Concertor 6020") == true);
            await devicePage.OpenActivityAsync(usage.Model);
            var activityPage = Assert.IsType<ActivityHostWorkspaceAreaViewModel>(mainWindow.CurrentWorkspaceAreaViewModel);
            Assert.Same(usage.Model, activityPage.Model);
            // Leaving the activity page returns to the device page.
            Assert.True(await mainWindow.PopWorkspaceAreaViewModelAsync(true));

            // Setting the serial number: after a wrong password, "try again" asks for the password anew (here cancelled).
            var passwordsAsked = 0;
            dialogs.Answer = async viewModel =>
            {
                Assert.IsType<SetPasswordDialogViewModel>(viewModel);
                passwordsAsked++;
                return false;
            };
            // The command waits on dialogs, so it runs on the thread pool. Its input is the
            // password wrong, the serial P42 and A.
            var setSerial = Task.Run(() => RunAsync(container, "device-page." + devicePage.Model.Id, "set-serial-with-properties", new JArray("wrong", "P42", "A")));
            // For up to three seconds, or until the command ends, a try-again question is answered
            // yes. After that YesNo turns false, so the next question ends the command. Exactly
            // one password dialog must have been shown, and its Answer cancelled it.
            await Task.WhenAny(setSerial, Task.Delay(3000));
            dialogs.YesNo = false;
            await setSerial;
            Assert.Equal(1, passwordsAsked);
            dialogs.YesNo = true;

            await mainWindow.PopWorkspaceAreaViewModelAsync(false);
            var sitePage = await CurrentAsync<SiteWorkspaceAreaViewModel>(mainWindow);
            // The site page fills its list asynchronously, so the device is polled for.
            await WaitUntil(() => sitePage.DeviceInfoViewModels.Any(d => d.Model == devicePage.Model));
            Assert.True(sitePage.DeviceInfoViewModels.Single(d => d.Model == devicePage.Model).IsConnected);
            Assert.Contains(sitePage.AdapterDeviceInfoViewModels, d => d.Model == adapter);

            // The device page is pushed back so that disconnecting must leave it.
            await mainWindow.PushWorkspaceAreaViewModelAsync(devicePage);
            devicePage.DisconnectCommand.Execute(null);
            await WaitUntil(() => !devicePage.Model.IsConnected && mainWindow.CurrentWorkspaceAreaViewModel != devicePage);
            // Disconnecting the device must also disconnect the adapter it was connected through.
            Assert.False(adapter.IsConnected);
            // The connection created a simulator for both the device and the adapter, so both are
            // deleted.
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(devicePage.Model.Simulator);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(adapter.Simulator);
        }

        // The PIM monitor is reached at its preset's address (127.0.0.1:5020); while nothing answers there, the failure says why.
        [Fact]
        public async Task PimMonitorConnectsThroughItsPresetAndAFailureSaysWhy()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            dialogs.Answer = async viewModel =>
            {
                ChooseProduct(viewModel, "pim_001", false);
                return true;
            };

            // Nothing listens on the preset's port yet. The connection fails, and the message box
            // gives its title and reason.
            Assert.False(await mainWindow.ConnectToDeviceAsync());
            Assert.Contains("Failed to connect to device|The product is not responding", dialogs.Messages);

            using (DeviceTests.NewPimDevice("2", 5020))
            {
                Assert.True(await mainWindow.ConnectToDeviceAsync());
                var devicePage = await CurrentAsync<DeviceWorkspaceAreaViewModel>(mainWindow);
                Assert.Equal("P1234", devicePage.Model.SerialNumber);
                await devicePage.Model.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
            }
        }

        // Closing the main window while a device is connected asks first: No keeps it open, Yes disconnects and closes.
        [Fact]
        public async Task ClosingWithAConnectedDeviceAsksBeforeDisconnecting()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            // The window services double resolved from the container raises the window's closing
            // event and counts the times the window is closed.
            var window = container.Resolve<ShellTests.WindowServicesDouble>();
            var products = container.Resolve<IProductServices>();
            var device = await container.Resolve<IDeviceServices>().GenerateDeviceAsync(products.GetProductMeta("concertor_6020"), BusType.Serial, ProtocolType.Modbus,
                new SerialConnectionMethod { IsSimulated = true }, System.Threading.CancellationToken.None);
            var adapter = device.AdapterDevice;
            var closing = new System.ComponentModel.CancelEventArgs();

            // No keeps the window open, which shows as Cancel set on the closing event.
            dialogs.YesNo = false;
            window.RaiseClosing(closing);
            // The question is shown asynchronously, so the test waits for its title before
            // checking the outcome.
            await WaitUntil(() => dialogs.Messages.Any(m => m.StartsWith("Active connections")));
            Assert.True(closing.Cancel);
            // The question names the connected device.
            Assert.Contains(device.Name, dialogs.Messages.Last());
            Assert.True(device.IsConnected);

            dialogs.YesNo = true;
            window.RaiseClosing(new System.ComponentModel.CancelEventArgs());
            // Yes must disconnect the device and the adapter and close the window exactly once.
            await WaitUntil(() => window.CloseCount == 1);
            Assert.False(device.IsConnected || adapter.IsConnected);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(device.Simulator);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(adapter.Simulator);
        }

        // J12-J14, J20, J21: a site is created through its dialog (an empty name is refused), renamed and removed.
        [Fact]
        public async Task SiteIsCreatedRenamedAndRemovedThroughItsDialogs()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            var sites = container.Resolve<ISiteServices>();
            // A random six-character suffix gives the site a name no other site has.
            var name = "Plant " + Guid.NewGuid().ToString("N").Substring(0, 6);

            dialogs.Answer = async viewModel =>
            {
                var create = (CreateSiteDialogViewModel)viewModel;
                var field = create.AllFormPropertyViewModels.Single();
                field.Value = "";
                // An empty name keeps OK disabled; a non-empty one enables it.
                Assert.False(create.OkCommand.CanExecute(null));
                field.Value = name;
                Assert.True(create.OkCommand.CanExecute(null));
                return true;
            };
            await RunAsync(container, "sites-page", "create-site");
            // Single fails unless exactly one site carries the new name.
            var site = sites.GetSites(true).Single(s => s.Name == name);

            // open-site takes the site id as its input.
            await RunAsync(container, "sites-page", "open-site", site.Id);
            await CurrentAsync<SiteWorkspaceAreaViewModel>(mainWindow);
            dialogs.Answer = async viewModel =>
            {
                ((RenameDialogViewModel)viewModel).AllFormPropertyViewModels.Single().Value = name + " renamed";
                return true;
            };
            await RunAsync(container, "site-page." + site.Id, "rename-site");
            Assert.Equal(name + " renamed", sites.GetSites(true).Single(s => s.Id == site.Id).Name);

            await RunAsync(container, "site-page." + site.Id, "remove-site");
            Assert.DoesNotContain(sites.GetSites(true), s => s.Id == site.Id);
            // Removing the current site leaves its page and returns to My Sites.
            Assert.IsType<MySitesWorkspaceAreaViewModel>(mainWindow.CurrentWorkspaceAreaViewModel);
        }

        // A site page lists the devices of its own site only (not a concertor connected into the default site), and its
        // "create product" refuses an empty name, creates the named product in the site and lists it, also when shown again.
        [Fact]
        public async Task SitePageListsItsOwnDevicesAndCreatesAProductInIt()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            var site = await container.Resolve<ISiteServices>().CreateSiteAsync("Hall B");
            // Generated outside the site, this device must not appear on the new site's page.
            var device = await container.Resolve<IDeviceServices>().GenerateDeviceAsync(container.Resolve<IProductServices>().GetProductMeta("concertor_6020"),
                BusType.Serial, ProtocolType.Modbus, new SerialConnectionMethod { IsSimulated = true }, System.Threading.CancellationToken.None);
            var adapter = device.AdapterDevice;
            dialogs.Answer = async viewModel =>
            {
                var create = (CreateDeviceDialogViewModel)viewModel;
                var product = create.AllFormPropertyViewModels.Single(p => p.Name == "SelectedProductOption");
                // The product options of this dialog hold IProduct values, unlike the connect
                // dialog's IProductMeta.
                product.Value = product.Model.Options.Cast<SelectableOption<IProduct>>().First(o => o.Value.Id == "concertor_6020");
                var name = create.AllFormPropertyViewModels.Single(p => p.Name == "DeviceName");
                name.Value = "";
                Assert.False(create.OkCommand.CanExecute(null));
                name.Value = "Pump 1";
                Assert.True(create.OkCommand.CanExecute(null));
                return true;
            };

            await RunAsync(container, "sites-page", "open-site", site.Id);
            var sitePage = await CurrentAsync<SiteWorkspaceAreaViewModel>(mainWindow);
            // Neither the device generated above nor its adapter belongs to this site.
            Assert.Empty(sitePage.DeviceInfoViewModels.Concat(sitePage.AdapterDeviceInfoViewModels));
            sitePage.MenuViewModel.ItemViewModels.OfType<WorkspaceAreaMenuSelectableViewModel>().Single(i => i.Id == "create-product").SelectCommand.Execute(null);
            // The product is created and listed asynchronously after the dialog closes.
            await WaitUntil(() => sitePage.DeviceInfoViewModels.Any(d => d.Model.Name == "Pump 1"));

            await mainWindow.PopWorkspaceAreaViewModelAsync(true);
            await RunAsync(container, "sites-page", "open-site", site.Id);
            // The page is built anew, so the product must also be loaded from the site's stored
            // devices.
            sitePage = await CurrentAsync<SiteWorkspaceAreaViewModel>(mainWindow);
            Assert.Equal("Pump 1", sitePage.DeviceInfoViewModels.Single().Model.Name);
            Assert.Empty(sitePage.AdapterDeviceInfoViewModels);

            // Changed to a product without on/off, auto-off and adaptive level, its info offers none of them any more.
            var info = sitePage.DeviceInfoViewModels.Single();
            // The info's activity view models appear asynchronously, so all three are awaited
            // before the product is changed.
            await WaitUntil(() => info.OnOffActivityViewModel != null && info.AutoOffActivityViewModel != null && info.AdaptiveLevelActivityViewModel != null);
            var products = container.Resolve<IProductServices>();
            await info.Model.ChangeProductAsync(await products.CreateProduct(products.GetProductMeta("pim_001"), "Default"));
            // pim_001 has none of the three activities, so all three view models must become null.
            await WaitUntil(() => info.OnOffActivityViewModel == null && info.AutoOffActivityViewModel == null && info.AdaptiveLevelActivityViewModel == null);

            // The concertor and its adapter each got a simulator, so both are deleted after the
            // disconnect.
            await device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(device.Simulator);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(adapter.Simulator);
        }

        // The developer's dump view lists the device's values; its filter is a regular expression matched regardless of
        // case, also against the values read after it was typed, and one still being typed ("Motor[") changes nothing.
        [Fact]
        public async Task DumpViewFiltersTheValuesByARegularExpression()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            var device = await container.Resolve<IDeviceServices>().GenerateDeviceAsync(container.Resolve<IProductServices>().GetProductMeta("concertor_6020"),
                BusType.Serial, ProtocolType.Modbus, new SerialConnectionMethod { IsSimulated = true }, System.Threading.CancellationToken.None);
            var adapter = device.AdapterDevice;
            var dump = container.Resolve<FrameworkTests.HostViewModel>().Create<DeviceDumpViewModel>(device);
            // Set before the view model is ready, so the filter must also apply to the values read
            // afterwards.
            dump.Filter = "speed";
            await dump.IsReadyAsync;

            Assert.Contains(dump.CellViewModels, c => c.Key == "MotorSpeed");
            // Holds in both directions: every key containing Speed is shown and every other key is
            // hidden, so speed matches Speed.
            Assert.All(dump.CellViewModels, c => Assert.Equal(c.Key.Contains("Speed"), c.IsAvailable));
            // Motor[ is not a valid regular expression (the set is never closed). Setting it must
            // not throw, and the next filter takes effect normally.
            dump.Filter = "Motor[";
            dump.Filter = @"^\S+$";
            // ^\S+$ matches any key without whitespace, so every cell must be shown.
            Assert.All(dump.CellViewModels, c => Assert.True(c.IsAvailable));

            await device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(device.Simulator);
            await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(adapter.Simulator);
        }

        // J37: the package manager imports a package file and lists it under its product.
        [Fact]
        public async Task PackageManagerImportsAPackage()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            var name = "pages-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The open-file dialog will return this package file.
            dialogs.FilePath = FirmwareTests.MakePackage(NewFolder(), name);

            Assert.True(await mainWindow.ShowPackageManagerAsync());
            var packageManager = await CurrentAsync<PackageManagerWorkspaceAreaViewModel>(mainWindow);
            // The import runs through the automation command and lists the package asynchronously,
            // under its product's category.
            await RunAsync(container, "package-manager-page", "import-firmware-package");

            await WaitUntil(() => packageManager.ProductCategoryViewModels.SelectMany(c => c.FirmwarePackageViewModels).Any(p => p.Model.Name == name));
            Assert.Contains(container.Resolve<IFirmwareServices>().GetFirmwarePackages(), p => p.Name == name);

            // An import the user cancels at the unsigned-package warning imports nothing and leaves no loading indicator on.
            var cancelled = "pages-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            dialogs.FilePath = FirmwareTests.MakePackage(NewFolder(), cancelled);
            dialogs.YesNo = false;
            await RunAsync(container, "package-manager-page", "import-firmware-package");
            // Two messages means the first import's warning and this one, which was answered no.
            await WaitUntil(() => dialogs.Messages.Count == 2);
            await WaitUntil(() => !packageManager.IsLoadingIndicator && !mainWindow.ShowLoadingIndicator);
            Assert.DoesNotContain(container.Resolve<IFirmwareServices>().GetFirmwarePackages(), p => p.Name == cancelled);
        }

        // J40: the UI scaling and the language set on the settings page are kept for the next start.
        [Fact]
        public async Task SettingsPageKeepsTheUIScalingAndTheLanguage()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            // UIScaling is kept across starts, so the old value is saved here and restored in
            // finally.
            var before = container.Resolve<IApplicationServices>().UIScaling;
            try
            {
                Assert.True(await mainWindow.ShowSettingsAsync());
                var settings = await CurrentAsync<SettingsWorkspaceAreaViewModel>(mainWindow);
                // Form values are set as text, the way the settings page receives them.
                settings.DefaultFormPropertyViewModels.Single(p => p.Name == "UIScaling").Value = "1.5";
                settings.DefaultFormPropertyViewModels.Single(p => p.Name == "Language").Value = "Deutsch";

                // A second start over a new user-data folder must read both settings back, so they
                // are not kept under the user-data root.
                var next = await StartAsync(NewFolder());
                Assert.Equal(1.5, next.container.Resolve<IApplicationServices>().UIScaling);
                Assert.Equal("de", next.container.Resolve<ILanguageServices>().CurrentLanguage.Id);
            }
            finally
            {
                // Restores the scaling and English so that later tests start from the usual
                // settings.
                container.Resolve<IApplicationServices>().UIScaling = before;
                container.Resolve<ILanguageServices>().SelectLanguage("en");
            }
        }

        // Startup jobs over the document server: a newer DST is offered (the user says "not now") and the latest IOM is
        // downloaded where the Support page looks for it.
        [Fact]
        public async Task StartupOffersTheNewerDstAndDownloadsTheLatestIom()
        {
            var served = NewFolder();
            // Builds one entry of the served documents.json. The DST zip gets category 2 and both
            // manuals category 1.
            JObject Document(string fileName, string revision, string category) => new JObject { ["SALES_CODE"] = "DST 001", ["FILE_NAME"] = fileName, ["PHYS_DOC_ID"] = "1", ["PUBL_NO"] = "1", ["PUBL_REV"] = revision, ["Category"] = new JObject { ["ID"] = category } };
            File.WriteAllText(Path.Combine(served, "documents.json"), new JArray(Document("DST 99.0.0.zip", "99.0.0", "2"), Document("IOM DST en.pdf", "A", "1"), Document("IOM DST de.pdf", "A", "1")).ToString());
            File.WriteAllText(Path.Combine(served, "IOM DST en.pdf"), "IOM");
            File.WriteAllText(Path.Combine(served, "IOM DST de.pdf"), "IOM de");
            // Loads the settings from Content/Settings so that the document server URL can be
            // read, replaced and later restored.
            Config.Initialize(null, CommonServicesTests.FindContent().GetDirectory("Settings").FullName);
            var url = ApplicationSettings._.DocumentServerUrl;
            using (var server = new DocumentServer.DocumentServer(served))
            {
                ApplicationSettings._.DocumentServerUrl = server.Url;
                try
                {
                    var root = NewFolder();
                    var (container, mainWindow, dialogs) = await StartAsync(root);

                    // Allows up to 1000 tries 10 ms apart, because startup runs both the update
                    // check and the downloads.
                    await WaitUntil(() => mainWindow.StatusText == "Successfully downloaded latest IOM", 1000);
                    // The newer DST 99.0.0 is offered in a Software Update box, answered by the
                    // YesNo default.
                    Assert.Contains(dialogs.Messages, m => m.StartsWith("Software Update|"));
                    await WaitUntil(() => ReadWritten(Path.Combine(root, "IOM documents", "IOM DST en.pdf")) == "IOM");
                    // Both manuals download side by side: neither empties the folder under the other.
                    Assert.Equal("IOM de", ReadWritten(Path.Combine(root, "IOM documents", "IOM DST de.pdf")));

                    // A document the server no longer has fails the download.
                    File.WriteAllText(Path.Combine(served, "documents.json"), new JArray(Document("IOM DST de.pdf", "A", "1")).ToString());
                    await Assert.ThrowsAsync<System.Net.WebException>(() => container.Resolve<IExternalSoftwareServices>().DownloadLatestIomAsync());
                }
                finally
                {
                    // The URL is a shared setting, so it is restored even when the test fails.
                    ApplicationSettings._.DocumentServerUrl = url;
                }
            }
        }

        // The settings page's help loads from Content/Help, below the help root.
        [Fact]
        public async Task SettingsPageLoadsTheHelpOfASetting()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            Assert.True(await mainWindow.ShowSettingsAsync());
            var settings = await CurrentAsync<SettingsWorkspaceAreaViewModel>(mainWindow);
            var rendering = settings.DefaultFormPropertyViewModels.Single(p => p.Name == "IsSoftwareRenderingForced");
            // The setting must offer help before the help is loaded.
            Assert.True(rendering.HasHelp);

            rendering.LoadHelpCommand.Execute(null);
            await WaitUntil(() => rendering.HelpInfo != null);
            Assert.Contains("without graphics hardware acceleration", rendering.HelpInfo.Content);
            // The help info also carries a width of 300.
            Assert.Equal(300, rendering.HelpInfo.Width);
        }

        // J44: the event-log page exports the items of the chosen types as CSV.
        [Fact]
        public async Task EventLogPageExportsCsv()
        {
            var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
            // The item's text, pages test, is what the export is searched for.
            await container.Resolve<IEventLogServices>().CreateItemAsync(SystemErrorEventLogItemType.TypeId, "SystemError", DateTime.Now, "pages test",
                new SystemErrorEventLogItemType.Content { Exception = new InvalidOperationException("Port closed") }, null, null, null);
            dialogs.FilePath = Path.Combine(NewFolder(), "log.csv");
            dialogs.YesNo = false;

            Assert.True(await mainWindow.ShowSupportAsync());
            await CurrentAsync<SupportWorkspaceAreaViewModel>(mainWindow);
            await RunAsync(container, "support-page", "show-logs");
            var logPage = await CurrentAsync<LogWorkspaceAreaViewModel>(mainWindow);
            Assert.NotEmpty(logPage.ItemTypeOptionViewModels);
            // With every type selected, the CSV export must contain the item.
            logPage.SelectAllItemTypesCommand.Execute(null);
            logPage.ExportCommand.Execute(null);

            await WaitUntil(() => ReadWritten(dialogs.FilePath).Contains("pages test"));

            // With every type deselected, the export holds no item.
            logPage.DeselectAllItemTypesCommand.Execute(null);
            // A new file name, so that the check below cannot read the earlier export.
            dialogs.FilePath = Path.Combine(NewFolder(), "log.log");
            logPage.ExportCommand.Execute(null);
            await WaitUntil(() => ReadWritten(dialogs.FilePath).Contains("items exported"));
            // With every type deselected, the file is still written, holding its items exported
            // line but not the item.
            Assert.DoesNotContain("pages test", ReadWritten(dialogs.FilePath));
        }

        // The IOM manual is chosen by the file's name in the user's language: an English user with only the German
        // manual downloaded (in "IOM documents", a name that holds "en") gets the shipped one. Explorer here is a script
        // that records what it is asked to open.
        [Fact]
        public async Task SupportPageOpensTheManualOfTheUsersLanguage()
        {
            var root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "IOM documents"));
            // Only a German manual is downloaded, so an English user must fall back to the shipped
            // one.
            File.WriteAllText(Path.Combine(root, "IOM documents", "IOM_DST_PCM_de.pdf"), "");
            var windir = NewFolder();
            var opened = Path.Combine(windir, "opened.txt");
            // A shell script named explorer.exe writes its first argument to opened.txt. It is
            // made executable with chmod and found through windir, so the test needs a Unix-like
            // host.
            File.WriteAllText(Path.Combine(windir, "explorer.exe"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
            Process.Start("chmod", "+x " + Path.Combine(windir, "explorer.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("windir", windir);
            try
            {
                var (container, mainWindow, dialogs) = await StartAsync(root);
                Assert.True(await mainWindow.ShowSupportAsync());
                var support = await CurrentAsync<SupportWorkspaceAreaViewModel>(mainWindow);
                support.LoadCommand.Execute(null);

                await WaitUntil(() => ReadWritten(opened) != "");
                // The manual opened is the shipped Resources/IOM_DST_PCM.pdf.
                Assert.EndsWith(Path.Combine("Resources", "IOM_DST_PCM.pdf"), ReadWritten(opened).Trim());
            }
            finally
            {
                // Clears windir so that no later test starts the recording script.
                Environment.SetEnvironmentVariable("windir", null);
            }
        }

        // J42, J43: the support page deletes log files older than 90 days from the file logger's folder and exports
        // the rest, with the dumps, as a zip.
        [Fact]
        public async Task SupportPageExportsTheLogFilesAsAZip()
        {
            var logs = NewFolder();
            File.WriteAllText(Path.Combine(logs, "old.log"), "old");
            // 100 days old, beyond the 90-day limit, while recent.log is new.
            File.SetLastWriteTime(Path.Combine(logs, "old.log"), DateTime.Now.AddDays(-100));
            File.WriteAllText(Path.Combine(logs, "recent.log"), "recent");
            Directory.CreateDirectory(Path.Combine(logs, "dumps"));
            File.WriteAllText(Path.Combine(logs, "dumps", "raw.dmp.json"), "{}");
            var before = LogManager.Current.Providers.ToArray();
            // The file logger is pointed at the test folder; the earlier providers are put back in
            // finally.
            LogManager.Initialize(new[] { new FileLoggerProvider(logs) });
            try
            {
                var (container, mainWindow, dialogs) = await StartAsync(NewFolder());
                dialogs.FilePath = Path.Combine(NewFolder(), "logs.zip");
                dialogs.YesNo = false;

                Assert.True(await mainWindow.ShowSupportAsync());
                var support = await CurrentAsync<SupportWorkspaceAreaViewModel>(mainWindow);
                // Old log files are already deleted when the support page is shown, before any
                // export.
                Assert.False(File.Exists(Path.Combine(logs, "old.log")));
                support.ExportAppLogsCommand.Execute(null);

                // A successful export is logged to the log folder, which the test polls instead of
                // watching the zip.
                await WaitUntil(() => Directory.GetFiles(logs).Any(f => ReadWritten(f).Contains("successfully saved")));
                using (var zip = System.IO.Compression.ZipFile.OpenRead(dialogs.FilePath))
                {
                    var names = zip.Entries.Select(e => e.FullName).ToArray();
                    Assert.Contains("recent.log", names);
                    // Zip entry names use forward slashes, so the dump in the dumps folder appears
                    // as dumps/raw.dmp.json.
                    Assert.Contains("dumps/raw.dmp.json", names);
                    Assert.DoesNotContain("old.log", names);
                }

                // Exported again to the same file (the user picks the earlier export), the zip is written anew.
                support.ExportAppLogsCommand.Execute(null);
                await WaitUntil(() => dialogs.Messages.Count == 2);
                // The same path is picked again, and the second export reports exactly as the
                // first did.
                Assert.Equal(dialogs.Messages[0], dialogs.Messages[1]);
                using (var zip = System.IO.Compression.ZipFile.OpenRead(dialogs.FilePath))
                {
                    var names = zip.Entries.Select(e => e.FullName).ToArray();
                    // The zip is rewritten rather than appended to, so no entry name occurs twice.
                    Assert.Equal(names.Distinct(), names);
                }
            }
            finally
            {
                LogManager.Initialize(before);
            }
        }
    }
}
