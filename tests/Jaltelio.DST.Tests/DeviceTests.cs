using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Application.ViewModels;
using Jaltelio.DST.Application.Environment;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Simulation;
using PimDevice;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class DeviceTests
    {
        private const string ProductId = "concertor_6020";

        // A container started as DSTApplication starts it, with the user data in a folder of its own.
        internal static async Task<IContainer> StartAsync(string userDataRoot, DirectoryInfo contentDirectory = null)
        {
            // Content is initialized first because the language services are given its Languages
            // directory.
            var builder = new ContainerBuilder();
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            var container = builder.Build();

            var content = container.Resolve<IContentServices>();
            content.Initialize(contentDirectory ?? CommonServicesTests.FindContent());
            container.Resolve<IEnvironmentServices>().RegisterPath("user-data-root", userDataRoot);
            container.Resolve<ILanguageServices>().Initialize(typeof(LanguageStrings), content.GetContentDirectory("Languages"));

            await container.Resolve<IProductServices>().InitializeAsync();
            await container.Resolve<ISiteServices>().InitializeAsync();
            await container.Resolve<ISimulationServices>().InitializeAsync();
            return container;
        }

        // The PIM stand-in on 127.0.0.1, identifying itself as PIM-001 P1234 with software version <major>.4.
        internal static PimMonitorDevice NewPimDevice(string major, int port = 0)
        {
            var pim = new PimMonitorDevice(port);
            pim.SetValue("PumpInfo", "name", null, "PIM-001");
            pim.SetValue("PumpInfo", "serial", null, "P1234");
            pim.SetValue("PumpInfo", "version", "0", major);
            pim.SetValue("PumpInfo", "version", "1", "4");
            return pim;
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each call names a fresh folder and
        /// runs never share user data.
        /// </summary>
        internal static string NewUserDataRoot() => Path.Combine(Path.GetTempPath(), "dst-tests-" + Guid.NewGuid().ToString("N"));

        private sealed class SimulatedDevice : IDisposable
        {
            public IContainer Container;
            public IDeviceServices Devices;
            public ISimulator Simulator;
            public ISimulator AdapterSimulator;
            public IDevice Device;
            public string Root;

            public async Task<double> ReadRawAsync(string name) => Convert.ToDouble((await Simulator.ReadValuesAsync(new[] { name })).Single().Value);

            public Task WriteRawAsync(string name, object value) => Simulator.WriteValuesAsync(new[] { new DeviceElementValue(name, value) });

            /// <summary>
            /// Dispose cannot be async, so each asynchronous cleanup is waited on in turn.
            /// </summary>
            public void Dispose()
            {
                Devices.DeleteAllDevicesAsync().Wait();
                Container.Resolve<ISimulationServices>().DeleteSimulatorAsync(Simulator).Wait();
                Container.Resolve<ISimulationServices>().DeleteSimulatorAsync(AdapterSimulator).Wait();
                Container.Dispose();
                // Directory.Delete throws on a missing folder, and nothing may have been written
                // under the root.
                if (Directory.Exists(Root))
                {
                    Directory.Delete(Root, true);
                }
            }
        }

        // Connects a simulated concertor_6020 the way the connect dialog does: product meta, bus, protocol, simulated method.
        private static async Task<SimulatedDevice> ConnectAsync(List<string> serviceEvents = null)
        {
            var root = NewUserDataRoot();
            var container = await StartAsync(root);
            var products = container.Resolve<IProductServices>();
            // The product must exist before a device of it can be generated.
            await products.CreateProduct(products.GetProductMeta(ProductId), "Default");

            var devices = container.Resolve<IDeviceServices>();
            if (serviceEvents != null)
            {
                // The events of concertor_6020 itself, not of the PCM connected through it.
                void Add(DeviceEventArgs e, string name) { if (e.Device.Product.Id == ProductId) serviceEvents.Add(name); }
                devices.DeviceCreated += (s, e) => Add(e, "created");
                devices.DeviceConnected += (s, e) => Add(e, "connected");
                devices.DeviceDisconnected += (s, e) => Add(e, "disconnected");
                devices.DeviceDeleted += (s, e) => Add(e, "deleted");
            }

            // As the connect dialog makes it: the connection makes a new simulator.
            var method = new SerialConnectionMethod { IsSimulated = true, SimulatorName = "test", BusType = BusType.Serial, Protocol = ProtocolType.Modbus };
            var device = await devices.GenerateDeviceAsync(products.GetProductMeta(ProductId), BusType.Serial, ProtocolType.Modbus, method, System.Threading.CancellationToken.None);
            // concertor_6020 connects through an adapter with its own simulator, and both
            // simulators are kept for cleanup.
            return new SimulatedDevice { Container = container, Devices = devices, Simulator = device.Simulator, AdapterSimulator = device.AdapterDevice.Simulator, Device = device, Root = root };
        }

        private static async Task WaitUntilAsync(Func<bool> condition)
        {
            // Polls up to 50 times at 100 ms each, about 5 s. The last check asserts, so a timeout
            // fails the test.
            for (var i = 0; i < 50 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(condition());
        }

        [Fact]
        public async Task SimulatedDeviceConnectsReadsSubmitsEditsAndDisconnects()
        {
            var serviceEvents = new List<string>();
            using (var s = await ConnectAsync(serviceEvents))
            {
                var device = s.Device;
                Assert.True(device.IsConnected);
                Assert.True(device.IsConnectedToSimulator);
                Assert.Equal(s.Simulator.SerialNumber, device.SerialNumber);
                Assert.Equal("Default", device.Product.Version);
                Assert.Equal(new[] { "created", "connected" }, serviceEvents);
                Assert.True(device.Session.IsLive);
                Assert.Equal(1, await s.ReadRawAsync("RemoteControl"));  // did-connect ran its sequence

                Assert.True(await device.UpdateElementsAsync(new[] { "MaxSpeed", "StatusMessage" }, TimeSpan.Zero));
                Assert.Equal(50.0, device.GetElement("MaxSpeed").CurrentValue);

                device.GetElement("MaxSpeed").EditedValue = 45.5;
                Assert.Single(device.ModifiedElements);
                var result = await device.SubmitEditedValuesAsync();
                Assert.True(result.successful);
                Assert.Empty(device.ModifiedElements);
                // The element holds a tenth of the raw value: 45.5 is written as 455, and raw 300
                // reads back below as 30.0.
                Assert.Equal(455, await s.ReadRawAsync("MaxSpeed"));

                await s.WriteRawAsync("MaxSpeed", 300);
                Assert.True(await device.UpdateElementsAsync(new[] { "MaxSpeed" }, TimeSpan.Zero));
                Assert.Equal(30.0, device.GetElement("MaxSpeed").CurrentValue);

                // Exclusive mode holds back reads that do not override it.
                await device.RequestExclusiveModeAsync(true);
                Assert.False(await device.UpdateElementsAsync(new[] { "MaxSpeed" }, TimeSpan.Zero));
                // The third argument lets this read override exclusive mode, so it is not held
                // back.
                Assert.True(await device.UpdateElementsAsync(new[] { "MaxSpeed" }, TimeSpan.Zero, true));
                await device.RequestExclusiveModeAsync(false);

                DeviceDisconnectedEventArgs disconnected = null;
                device.Disconnected += (sender, e) => disconnected = e;
                await device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
                Assert.Equal(DeviceDisconnectionReason.ManualDisconnect, disconnected.Reason);
                Assert.False(device.IsConnected);
                Assert.False(device.Session.IsLive);
                Assert.Equal(0, await s.ReadRawAsync("RemoteControl"));  // will-disconnect ran its sequence
                Assert.Contains("disconnected", serviceEvents);

                await s.Devices.DeleteDeviceAsync(device.SiteId, device.Id);
                Assert.Equal("deleted", serviceEvents.Last());
                Assert.False(s.Devices.TryGetExistingDevice(out _, device.Id));

                // A connection cancelled once its device is made leaves neither the device nor its connection behind.
                var cancellation = new System.Threading.CancellationTokenSource();
                IDevice cancelled = null;
                // Keeps the first device created and cancels as soon as it exists, so the
                // cancellation lands after the device is made.
                s.Devices.DeviceCreated += (sender, e) => { cancelled = cancelled ?? e.Device; cancellation.Cancel(); };
                var method = new SerialConnectionMethod { IsSimulated = true, SerialNumber = s.Simulator.SerialNumber, BusType = BusType.Serial, Protocol = ProtocolType.Modbus };
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => s.Devices.GenerateDeviceAsync(s.Container.Resolve<IProductServices>().GetProductMeta(ProductId), BusType.Serial, ProtocolType.Modbus, method, cancellation.Token));
                // The cancelled device is neither registered nor left connected.
                Assert.False(s.Devices.TryGetExistingDevice(out _, cancelled.Id));
                Assert.False(((Services.Domain.Device)cancelled).Connection.IsConnected);
            }
        }

        [Fact]
        public async Task ReconnectProductReachesTheSameSimulatedDevice()
        {
            using (var s = await ConnectAsync())
            {
                // A value written before the reconnect and read after it shows the same simulator
                // answered.
                await s.WriteRawAsync("MaxSpeed", 300);
                await s.Device.InvokeOperationAsync("reconnect-product", null, false);

                Assert.True(s.Device.IsConnected);
                Assert.Equal(s.Simulator.SerialNumber, s.Device.SerialNumber);
                Assert.True(await s.Device.UpdateElementsAsync(new[] { "MaxSpeed" }, TimeSpan.Zero));
                Assert.Equal(30.0, s.Device.GetElement("MaxSpeed").CurrentValue);
            }
        }

        [Fact]
        public async Task ChangeProductDialogOffersTheProfilesOfTheProduct()
        {
            using (var s = await ConnectAsync())
            {
                var dialog = s.Container.Resolve<ChangeProductDialogViewModel>();
                dialog.Setup(s.Device.Product);
                await dialog.IsReadyAsync;

                // The Profile field, required, offers the product's profiles and has the first chosen.
                var profile = dialog.AllFormPropertyViewModels.Single(p => p.Name == "SelectedProfileOption");
                // Single() fails if the product offers more than one profile.
                Assert.Equal("CONCERTOR_6020_modbus_rtu", profile.Model.Options.Cast<SelectableOption<Profile>>().Single().Value.Name);
                Assert.Equal("CONCERTOR_6020_modbus_rtu", dialog.SelectedProfile.Name);
            }
        }

        [Fact]
        public async Task AlarmFromTheDeviceIsListedAndItsResetterRunsTheResetSequence()
        {
            using (var s = await ConnectAsync())
            {
                var device = s.Device;
                await s.WriteRawAsync("AlarmCode", 2);
                await WaitUntilAsync(() => device.Alarms.Any(a => a.CurrentCode != null));
                // The raw code 2 is listed as A02.
                Assert.Equal("A02", device.Alarms.Single(a => a.CurrentCode != null).CurrentCode.Code);
                Assert.True(device.IsAlertAvailable(Alert.Notification));

                var resetter = device.Product.GetAlarmResetter("reset");
                await device.RaiseEventAsync(resetter.Event.EventName, resetter.Event.Target);
                Assert.Equal(1, await s.ReadRawAsync("AlarmReset"));

                // The pump clears its code once reset; the device's list follows.
                await s.WriteRawAsync("AlarmCode", 0);
                await WaitUntilAsync(() => device.Alarms.All(a => a.CurrentCode == null));
                Assert.False(device.IsAlertAvailable(Alert.Notification));
            }
        }

        [Fact]
        public async Task DeviceOfAnotherProductIsRefusedAndAnOperationRunsByName()
        {
            using (var s = await ConnectAsync())
            {
                var device = s.Device;

                // Copying the adapter's values passes over an element the device lacks and copies the others.
                var copy = new { elements = new[] { new { source = "BaudRate", target = "NoSuchElement" }, new { source = "BaudRate", target = "RampTime" } } };
                // The second pair is still copied after the first names an element the device
                // lacks, so the missing one is skipped without an error.
                await device.InvokeOperationAsync("copy-adapter-values", Newtonsoft.Json.Linq.JObject.FromObject(copy), false);
                // The device receives the adapter's BaudRate value, 192.
                Assert.Equal(192, await s.ReadRawAsync("RampTime"));

                await device.InvokeOperationAsync("disconnect", null, false);
                Assert.False(device.IsConnected);

                // The same simulator now answers as another product: connecting concertor_6020 to it is refused.
                await s.WriteRawAsync("ProductCode", 6021);
                var products = s.Container.Resolve<IProductServices>();
                var method = new SerialConnectionMethod { IsSimulated = true, SerialNumber = s.Simulator.SerialNumber, BusType = BusType.Serial, Protocol = ProtocolType.Modbus };
                var exception = await Assert.ThrowsAsync<DeviceConnectionFailedException>(() => s.Devices.GenerateDeviceAsync(products.GetProductMeta(ProductId), BusType.Serial, ProtocolType.Modbus, method, System.Threading.CancellationToken.None));
                Assert.Equal(DeviceConnectionFailure.ProductMismatch, exception.Failure);
                // A refused device leaves no connected device behind.
                Assert.Empty(s.Devices.GetConnectedDevices());

                var failures = new EventLogQuery();
                failures.TypeIds.Add("device-connection");
                // The refusal is also written to the event log under device-connection.
                Assert.Contains(s.Container.Resolve<IEventLogServices>().FindItems(failures), i => ((DeviceConnectionEventLogItemType.Content)i.Content).Failure == DeviceConnectionFailure.ProductMismatch);
            }
        }

        [Fact]
        public async Task DeviceNotMeetingTheProductConditionsIsRefusedAndItsTrialDeviceRemoved()
        {
            // A copy of the content (its settings are process-wide, so left out) in which pim_001 asks for software version 2 or later; the PIM stand-in reports 1.4.
            var root = NewUserDataRoot();
            var shipped = CommonServicesTests.FindContent();
            foreach (var file in shipped.GetFiles("*", SearchOption.AllDirectories).Where(f => !f.FullName.Contains(Path.DirectorySeparatorChar + "Settings" + Path.DirectorySeparatorChar)))
            {
                // The target path is root/Content followed by the file's path relative to the
                // shipped content.
                var target = new FileInfo(Path.Combine(root, "Content") + file.FullName.Substring(shipped.FullName.Length));
                target.Directory.Create();
                file.CopyTo(target.FullName);
            }

            var conditions = Path.Combine(root, "Content", "Products", "pim_001", "Default", "pim_001.pc.json");
            // Replace only works if the file holds exactly "conditions": []. Otherwise the file is
            // unchanged and the connection is not refused.
            File.WriteAllText(conditions, File.ReadAllText(conditions).Replace("\"conditions\": []", "\"conditions\": [ { \"element\": \"SoftwareVersionMajor\", \"operator\": \"GreaterThanOrEqual\", \"value\": 2 } ]"));
            try
            {
                using (var pim = NewPimDevice("1"))
                using (var container = await StartAsync(root, new DirectoryInfo(Path.Combine(root, "Content"))))
                {
                    var devices = container.Resolve<IDeviceServices>();
                    var deleted = new List<IDevice>();
                    devices.DeviceDeleted += (s, e) => deleted.Add(e.Device);

                    var method = new TCPConnectionMethod { IPAddress = "127.0.0.1", Port = pim.Port, BusType = BusType.TCP, Protocol = ProtocolType.PimMonitor };
                    var exception = await Assert.ThrowsAsync<DeviceConnectionFailedException>(() => devices.GenerateDeviceAsync(container.Resolve<IProductServices>().GetProductMeta("pim_001"), BusType.TCP, ProtocolType.PimMonitor, method, System.Threading.CancellationToken.None));

                    Assert.Equal(DeviceConnectionFailure.NoLongerCompatible, exception.Failure);
                    // The device was created and connected long enough to read its serial number,
                    // then deleted.
                    Assert.Equal("P1234", deleted.Single().SerialNumber);  // the device connected to evaluate the conditions
                    Assert.False(deleted.Single().IsConnected);
                    Assert.False(devices.TryGetExistingDevice(out _, deleted.Single().Id));
                }
            }
            finally
            {
                // Runs even when an assertion fails, after the container using the copied content
                // has been disposed.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task ConditionsCombineAndCompareVersionsNumerically()
        {
            using (var s = await ConnectAsync())
            {
                var device = s.Device;
                await device.UpdateElementsAsync(new[] { "MaxSpeed", "SoftwareVersionMajor" }, TimeSpan.Zero);

                DeviceElementCondition Condition(string json) => new DeviceElementCondition(Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceElementConditionContract>(json));

                // MaxSpeed reads 50 here, so GreaterThan 40 holds and the LessThanOrequal 40 check
                // below fails.
                Assert.True(device.EvaluateConditions(new[] { Condition("{ element: 'MaxSpeed', operator: 'GreaterThan', value: 40 }") }));
                Assert.False(device.EvaluateConditions(new[] { Condition("{ element: 'MaxSpeed', operator: 'LessThanOrequal', value: 40 }") }));
                // MaxSpeed equal to 1 is false, but SoftwareVersionMajor equal to 1 is true, so
                // the Or is true.
                Assert.True(device.EvaluateConditions(new[] { Condition("{ operator: 'Or', conditions: [ { element: 'MaxSpeed', operator: 'Equal', value: 1 }, { element: 'SoftwareVersionMajor', operator: 'Equal', value: 1 } ] }") }));
                Assert.True(device.EvaluateConditions(new[] { Condition("{ operator: 'Not', conditions: [ { element: 'MaxSpeed', operator: 'Equal', value: 1 } ] }") }));
                // An element that was never read gives null, neither true nor false.
                Assert.Null(device.EvaluateConditions(new[] { Condition("{ element: 'TripCode', operator: 'Equal', value: 0 }") }));  // never read
                // Version parts compare as numbers, so 10 beats 9, even though the text "1.0.10"
                // sorts before "1.0.9".
                Assert.True(device.EvaluateConditions(new[] { Condition("{ conditionType: 'Version', left: { type: 'Constant', value: '1.0.10' }, operator: 'GreaterThan', value: '1.0.9' }") }));
                // A part that is not a number makes the comparison false rather than throwing.
                Assert.False(device.EvaluateConditions(new[] { Condition("{ conditionType: 'Version', left: { type: 'Constant', value: '1.0.x' }, operator: 'GreaterThan', value: '1.0.9' }") }));  // not a version number
            }
        }

        [Fact]
        public async Task PareoEventLogRecordsAreDecodedBigEndian()
        {
            var input = Path.GetTempFileName();
            var output = Path.GetTempFileName();
            try
            {
                // timestamp 2021-01-01 00:00:00, event 0 (pump running), 300 starts, 1200 h
                File.WriteAllBytes(input, new byte[] { 0x5F, 0xEE, 0x66, 0x00, 0x00, 0x01, 0x2C, 0x04, 0xB0 });
                // GetTempFileName creates the file, so it is removed to show the decoder writes
                // the output itself.
                File.Delete(output);
                var builder = new ContainerBuilder();
                builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
                using (var container = builder.Build())
                {
                    await container.Resolve<IAlarmLogServices>().DecodePareoLog(input, output, "event");
                }

                Assert.Equal("2021/01/01, 00:00:00, pump running, 300 starts, 1200 h", File.ReadAllLines(output).Single());
            }
            finally
            {
                File.Delete(input);
                // File.Delete does not throw when the file is already gone.
                File.Delete(output);
            }
        }
    }
}
