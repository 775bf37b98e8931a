/*
 * Drives the firmware activity end to end against a simulated concertor_6020 device. ConnectAsync
 * starts a container, creates the product and a uniquely named simulator, and generates a device
 * for it over simulated serial Modbus. OpenAsync then builds, sets up and activates an activity
 * for that device. The test steps the wizard from selection through file options, ready and
 * installing to the completed page with NextPageAsync, which polls through WaitUntilAsync because
 * page changes and installation finish asynchronously.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Activities.Firmware.ViewModels;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Simulation;
using Xunit;

namespace Jaltelio.DST.Tests
{
    /// <summary>
    /// Sharing this xUnit collection with the other simulated concertor_6020 tests makes xUnit run
    /// them one after another rather than in parallel.
    /// </summary>
    [Collection("simulated concertor_6020")]
    public class FirmwareWizardTests
    {
        // Opens an activity of the device's product layout as the application's activity hosts do.
        internal static async Task<TViewModel> OpenAsync<TViewModel>(IContainer container, IDevice device, string activityId) where TViewModel : ActivityViewModel
        {
            // Searches each layout's root container for a usage of the activity id and skips
            // layouts without a root container; First throws if no layout uses the id.
            var usage = device.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage(activityId)).First(u => u != null);
            var activity = container.Resolve<FrameworkTests.HostViewModel>().Create<TViewModel>(usage);
            // Setup gives the activity its device before activation, the same order the framework
            // tests use.
            await activity.SetupAsync(device);
            await activity.ActivateAsync();
            return activity;
        }

        // A simulated concertor_6020 connected in a container started as DSTApplication starts it.
        internal static async Task<(IContainer container, ISimulator simulator, IDevice device)> ConnectAsync(string root)
        {
            var container = await DeviceTests.StartAsync(root);
            await container.Resolve<IFirmwareServices>().InitializeAsync();
            var products = container.Resolve<IProductServices>();
            await products.CreateProduct(products.GetProductMeta("concertor_6020"), "Default");
            // A new GUID without dashes gives each test's simulator its own name, which the
            // connection method then uses to reach it.
            var name = Guid.NewGuid().ToString("N");
            var simulator = await container.Resolve<ISimulationServices>().CreateSimulatorAsync(name, "concertor_6020");
            var method = new SerialConnectionMethod { IsSimulated = true, SerialNumber = simulator.SerialNumber, SimulatorName = name, BusType = BusType.Serial, Protocol = ProtocolType.Modbus };
            var device = await container.Resolve<IDeviceServices>().GenerateDeviceAsync(products.GetProductMeta("concertor_6020"), BusType.Serial, ProtocolType.Modbus, method, System.Threading.CancellationToken.None);
            return (container, simulator, device);
        }

        internal static Task WaitUntilAsync(Func<bool> condition, string what = null) => WaitUntilAsync(() => Task.FromResult(condition()), what);

        internal static async Task WaitUntilAsync(Func<Task<bool>> condition, string what = null)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds), and stops early once the
            // condition holds. The condition is checked once more so a timeout fails the assertion
            // with the optional description as its message.
            for (var i = 0; i < 100 && !await condition(); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(await condition(), what);
        }

        private static async Task<TPage> NextPageAsync<TPage>(ChangeFirmwareWizardViewModel wizard) where TPage : class, IViewModel
        {
            // Next can be disabled while the current page is busy, so the test waits for it first.
            // After executing, it waits for a page of the expected type and for that page to be
            // ready, because the switch is asynchronous.
            await WaitUntilAsync(() => wizard.NextCommand.CanExecute(null));
            wizard.NextCommand.Execute(null);
            await WaitUntilAsync(() => wizard.CurrentPageViewModel is TPage);
            var page = (TPage)wizard.CurrentPageViewModel;
            await page.IsReadyAsync;
            return page;
        }

        [Fact]
        public async Task WizardOffersTheProductsPackagesAndInstallsTheSelectedOneOnTheSimulatedDevice()
        {
            var root = DeviceTests.NewUserDataRoot();
            var (container, simulator, device) = await ConnectAsync(root);
            try
            {
                var firmware = container.Resolve<IFirmwareServices>();
                // A concertor_6020 package with the CCI method: the one the wizard should offer
                // and install.
                var package = await firmware.ImportFirmwarePackageAsync(FirmwareTests.MakePackage(Path.Combine(root, "in"), "6020-181", "CCI"));

                // A package made for another product is not offered.
                var otherProduct = FirmwareTests.MakePackage(Path.Combine(root, "in"), "pim-001");
                // meta.json is read in full before its entry is deleted. A new entry is then
                // written with the product id swapped, so this package names pim_001 instead.
                using (var zip = ZipFile.Open(otherProduct, ZipArchiveMode.Update))
                {
                    var entry = zip.GetEntry("meta.json");
                    string meta;
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        meta = reader.ReadToEnd().Replace("concertor_6020", "pim_001");
                    }

                    entry.Delete();
                    using (var writer = new StreamWriter(zip.CreateEntry("meta.json").Open()))
                    {
                        writer.Write(meta);
                    }
                }

                await firmware.ImportFirmwarePackageAsync(otherProduct);

                var activity = await OpenAsync<FirmwareActivityViewModel>(container, device, "firmware");
                var closed = false;
                activity.CloseRequested += (s, e) => closed = true;
                var wizard = activity.WizardViewModel;
                Assert.Same(wizard, activity.GetWizardViewModel());
                await wizard.IsReadyAsync;

                var select = Assert.IsType<SelectFirmwarePackagePageViewModel>(wizard.CurrentPageViewModel);
                await select.IsReadyAsync;
                // Only the concertor_6020 package is listed and it is preselected, so the pim_001
                // package was filtered out.
                Assert.Equal(new[] { package.Id }, select.FirmwarePackageListViewModels.Select(vm => vm.Model.Id));
                Assert.Same(package, select.SelectedFirmwarePackageListViewModel.Model);

                var options = await NextPageAsync<FirmwareFileOptionsPageViewModel>(wizard);
                Assert.Equal(new[] { "firmware.bin" }, options.FirmwareFileOptionsViewModels.Select(vm => vm.FileName));
                await NextPageAsync<ReadyToInstallFirmwarePackagePageViewModel>(wizard);
                // The wizard keeps the chosen application method per firmware file under
                // "selected-method". The single file should carry the CCI method the package was
                // made with.
                Assert.Equal(FirmwareApplicationMethod.CCI, wizard.Model.FileContexts[package.FirmwareFiles.Single()]["selected-method"]);

                var installing = await NextPageAsync<InstallingFirmwarePackagePageViewModel>(wizard);
                // CanMoveNext turning true marks the end of installation. By then progress must
                // equal its nonzero total and the last feedback entry must be Success.
                await WaitUntilAsync(() => installing.CanMoveNext);
                Assert.True(installing.IsSuccess);
                Assert.True(installing.TotalProgress > 0);
                Assert.Equal(installing.TotalProgress, installing.Progress);
                Assert.Equal(InstallFirmwareFeedbackStatus.Success, installing.FeedbackViewModels.Last().Status);
                // The simulator must report the installed package as the same instance that was
                // imported.
                Assert.Same(package, await simulator.ReadFirmwareAsync());

                var completed = await NextPageAsync<FirmwarePackageInstallationCompletedPageViewModel>(wizard);
                Assert.True(completed.IsSuccess);
                Assert.Contains(package.DisplayName, completed.ResultMessage);
                wizard.FinishCommand.Execute(null);
                Assert.True(closed);
                activity.Dispose();
            }
            finally
            {
                // Runs even when an assertion fails. Devices are deleted before their simulator,
                // then the container is disposed and the temporary user data root is removed
                // recursively.
                await container.Resolve<IDeviceServices>().DeleteAllDevicesAsync();
                await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(simulator);
                container.Dispose();
                Directory.Delete(root, true);
            }
        }
    }
}
