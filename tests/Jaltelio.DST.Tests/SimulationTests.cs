/*
 * Tests the device simulator inside a full container built from the application assemblies, with
 * content from the repository's Content folder and product services initialized before simulation
 * services. Each test builds its own container through StartAsync, creates a simulator for one
 * product, and in a finally block deletes the simulator and disposes the container. The tests
 * cover values at startup, waveform values that change over time, delayed writes and reset, the
 * virtual HMI's filter, injected IO errors, saving and reloading simulators through JSON files,
 * and creating a simulator on connect when the serial number is unknown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Connectivity.Simulation;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Services.Simulation.ViewModels;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Product that every simulator here is created for; the numbers asserted below are its
        /// default element values.
        /// </summary>
        private const string ProductId = "concertor_6020";

        // A container started as DSTApplication.OnWork starts these services; the product is created as DeviceServices does.
        private static async Task<IContainer> StartAsync(bool createProduct = true)
        {
            var builder = new ContainerBuilder();
            // Registers every exported component in assemblies whose names match the pattern, so
            // the real services are used and not doubles.
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            var container = builder.Build();

            // Content goes in first; product initialization reads product definitions from it.
            container.Resolve<IContentServices>().Initialize(CommonServicesTests.FindContent());
            var products = container.Resolve<IProductServices>();
            await products.InitializeAsync();
            // Tests passing false create the product themselves, or need a start where it does not
            // exist yet.
            if (createProduct)
            {
                await products.CreateProduct(products.GetProductMeta(ProductId), "Default");
            }

            await container.Resolve<ISimulationServices>().InitializeAsync();
            return container;
        }

        /// <summary>
        /// Reads a single element; Single fails unless exactly one value comes back, and the value
        /// is converted to double so asserts compare numbers whatever type the simulator stores.
        /// </summary>
        private static async Task<double> ReadAsync(ISimulator simulator, string name)
        {
            return Convert.ToDouble((await simulator.ReadValuesAsync(new[] { name })).Single().Value);
        }

        [Fact]
        public async Task SimulatedDeviceStartsAtItsDefaultsAndWavesChangeOverTime()
        {
            var container = await StartAsync();
            var simulation = container.Resolve<ISimulationServices>();
            var simulator = await simulation.CreateSimulatorAsync("test", ProductId);
            try
            {
                // A new simulator starts at the product's default values.
                Assert.Equal(6020, await ReadAsync(simulator, "ProductCode"));
                Assert.Equal(500, await ReadAsync(simulator, "MaxSpeed"));  // 50.0 Hz read raw, scaling 0.1
                Assert.Equal(1234, await ReadAsync(simulator, "OperatingHours"));
                // Unknown element names give an empty result rather than an exception.
                Assert.Empty(await simulator.ReadValuesAsync(new[] { "NoSuchElement" }));

                // MotorSpeed follows a wave, so after 400 ms it differs, and it stays between 0
                // and the raw MaxSpeed of 500.
                var speed = await ReadAsync(simulator, "MotorSpeed");
                await Task.Delay(400);
                Assert.NotEqual(speed, await ReadAsync(simulator, "MotorSpeed"));
                Assert.InRange(await ReadAsync(simulator, "MotorSpeed"), 0, 500);
            }
            finally
            {
                await simulation.DeleteSimulatorAsync(simulator);
                container.Dispose();
            }
        }

        [Fact]
        public async Task WriteLandsAfterItsDelayAndResetRestoresTheDefaults()
        {
            var container = await StartAsync();
            var simulation = container.Resolve<ISimulationServices>();
            var simulator = await simulation.CreateSimulatorAsync("test", ProductId);
            try
            {
                // Writes are held back this long before they take effect.
                simulator.WriteValueDelay = TimeSpan.FromMilliseconds(300);
                // Deliberately not awaited, so the read below runs while the write is still
                // pending.
                var write = simulator.WriteValuesAsync(new[] { new DeviceElementValue("RampTime", 20), new DeviceElementValue("MaxSpeed", 400) });

                // Within the 300 ms delay RampTime still reads its default of 10.
                Assert.Equal(10, await ReadAsync(simulator, "RampTime"));
                // Awaiting the write returns one success flag per written element; both must be
                // true.
                Assert.True((await write).Values.All(r => r));
                Assert.Equal(20, await ReadAsync(simulator, "RampTime"));
                Assert.Equal(400, await ReadAsync(simulator, "MaxSpeed"));

                // Reset is on the concrete Simulator and brings back the defaults, 10 and 500.
                await ((Simulator)simulator).ResetAsync();
                Assert.Equal(10, await ReadAsync(simulator, "RampTime"));
                Assert.Equal(500, await ReadAsync(simulator, "MaxSpeed"));
            }
            finally
            {
                await simulation.DeleteSimulatorAsync(simulator);
                container.Dispose();
            }
        }

        [Fact]
        public async Task VirtualHMIShowsTheElementsThatMatchItsFilter()
        {
            var container = await StartAsync();
            var simulation = container.Resolve<ISimulationServices>();
            var simulator = (Simulator)await simulation.CreateSimulatorAsync("test", ProductId);
            // The view model is resolved with Setup binding it to this simulator before it becomes
            // ready.
            var hmi = container.Resolve<SimulatorVirtualHMIViewModel>(vm => vm.Setup(simulator));
            try
            {
                await hmi.IsReadyAsync;
                // Names of form properties the filter currently leaves visible.
                string[] Visible() => hmi.DeviceElementFormPropertyViewModels.Where(p => p.IsVisible).Select(p => p.Model.Name).ToArray();

                // The filter is used as a case-insensitive pattern: "^m..speed" matches MaxSpeed
                // and MinSpeed, but not MotorSpeed, which has three letters between M and speed.
                hmi.Filter = "^m..speed";
                // Sorted, since the order of visible properties is not part of the expectation.
                Assert.Equal(new[] { "MaxSpeed", "MinSpeed" }, Visible().OrderBy(n => n));
                // "(high" is not a valid regular expression, yet SerialNumberHigh is still shown,
                // so an invalid pattern is matched as plain, case-insensitive text.
                hmi.Filter = "(high";
                Assert.Equal(new[] { "SerialNumberHigh" }, Visible());
            }
            finally
            {
                hmi.Filter = "";
                await simulation.DeleteSimulatorAsync(simulator);
                container.Dispose();
            }
        }

        [Fact]
        public async Task InjectedIOErrorsFailReadsAndWrites()
        {
            var container = await StartAsync();
            var simulation = container.Resolve<ISimulationServices>();
            var simulator = (Simulator)await simulation.CreateSimulatorAsync("test", ProductId);
            try
            {
                // While enabled, every read throws IOException.
                simulator.IsIOErrorOnReadSimulationEnabled = true;
                await Assert.ThrowsAsync<IOException>(() => simulator.ReadValuesAsync(new[] { "RampTime" }));

                simulator.IsIOErrorOnReadSimulationEnabled = false;
                simulator.IsIOErrorOnWriteSimulationEnabled = true;
                // A failed write leaves the value untouched; RampTime still reads its default of
                // 10.
                await Assert.ThrowsAsync<IOException>(() => simulator.WriteValuesAsync(new[] { new DeviceElementValue("RampTime", 20) }));
                Assert.Equal(10, await ReadAsync(simulator, "RampTime"));
            }
            finally
            {
                await simulation.DeleteSimulatorAsync(simulator);
                container.Dispose();
            }
        }

        [Fact]
        public async Task SavedSimulatorIsLoadedAgainWithItsValuesAndSettings()
        {
            var container = await StartAsync();
            var simulation = container.Resolve<ISimulationServices>();
            var simulator = await simulation.CreateSimulatorAsync("saved", ProductId);
            // Saved simulators live in the Simulators folder under Content, one JSON file named
            // after each simulator's serial number.
            var folder = CommonServicesTests.FindContent().CreateSubdirectory("Simulators").FullName;
            var saved = Path.Combine(folder, simulator.SerialNumber + ".json");
            var broken = Path.Combine(folder, "broken-test.json");
            IContainer restarted = null;
            ISimulator loaded = null;
            try
            {
                // The write triggers a save; the read delay set next is a setting that must
                // survive as well.
                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("RampTime", 42) });
                simulator.ReadValueDelay = TimeSpan.FromMilliseconds(5);
                // A file whose product does not exist must be skipped on load without stopping the
                // other simulators from loading.
                File.WriteAllText(broken, "{ \"version\": \"1.0\", \"data\": { \"SerialNumber\": \"broken\", \"ProductId\": \"no_such_product\" } }");
                // Waits up to five seconds for the save file to appear.
                for (var i = 0; i < 50 && !File.Exists(saved); i++)
                {
                    await Task.Delay(100);
                }

                // Gives the save caused by the later read delay change time to reach the file.
                await Task.Delay(200);

                // A new start, where the product is not created yet and a saved file names an unknown product.
                restarted = await StartAsync(createProduct: false);
                var reloaded = restarted.Resolve<ISimulationServices>();
                // Loaded from the saved file by serial number, in a container where the product
                // was never created.
                loaded = await reloaded.GetSimulatorAsync(simulator.SerialNumber);

                Assert.NotNull(loaded);
                Assert.Equal("saved", loaded.Name);
                Assert.Equal(TimeSpan.FromMilliseconds(5), loaded.ReadValueDelay);
                Assert.Equal(42, await ReadAsync(loaded, "RampTime"));
                // Neither the broken file nor a serial number without a file yields a simulator.
                Assert.Null(await reloaded.GetSimulatorAsync("broken"));
                Assert.Null(await reloaded.GetSimulatorAsync("unknown"));
            }
            finally
            {
                File.Delete(broken);
                await simulation.DeleteSimulatorAsync(simulator);
                // The reloaded simulator belongs to the second container and is deleted there; the
                // null check covers a restart that failed.
                await (restarted?.Resolve<ISimulationServices>().DeleteSimulatorAsync(loaded) ?? Task.CompletedTask);
                restarted?.Dispose();
                container.Dispose();
            }

            // Deleting the simulator also removes its saved file.
            Assert.False(File.Exists(saved));
        }

        [Fact]
        public async Task UnknownSerialNumberGetsANewSimulatorOnConnectAndTheSimulatorCanDisconnect()
        {
            var container = await StartAsync(createProduct: false);
            var products = container.Resolve<IProductServices>();
            // The product is created with serial bus and Modbus, which must match the connection
            // method below.
            var product = await products.CreateProduct(products.GetProductMeta(ProductId), BusType.Serial, ProtocolType.Modbus, "Default");
            var simulation = container.Resolve<ISimulationServices>();
            // IsSimulated routes the connection to a simulator; no simulator has the serial number
            // "unknown", so one named "new" is created.
            var method = new SerialConnectionMethod { IsSimulated = true, SerialNumber = "unknown", SimulatorName = "new", BusType = BusType.Serial, Protocol = ProtocolType.Modbus };

            var connection = (SimulatedConnection)await container.Resolve<IConnectionServices>().ConnectAsync(product, method);
            try
            {
                Assert.True(connection.IsConnected);
                Assert.Equal("new", connection.Simulator.Name);
                // The connection takes on the new simulator's serial number, not the one
                // requested.
                Assert.NotEqual("unknown", connection.SerialNumber);
                Assert.Equal(connection.Simulator.SerialNumber, connection.SerialNumber);
                // The created simulator is registered with the simulation services under that
                // serial number.
                Assert.Same(connection.Simulator, await simulation.GetSimulatorAsync(connection.SerialNumber));

                ((Simulator)connection.Simulator).RequestDisconnect();
                for (var i = 0; i < 20 && connection.IsConnected; i++)
                {
                    await Task.Delay(50);
                }

                Assert.False(connection.IsConnected);
            }
            finally
            {
                await simulation.DeleteSimulatorAsync(connection.Simulator);
                container.Dispose();
            }
        }
    }
}
