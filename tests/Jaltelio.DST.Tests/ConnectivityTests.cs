/*
 * Tests device connectivity through the program's profile and connection services. For Modbus RTU,
 * the tests cover grouped reads, bit-field writes, dumps and failure handling against an in-memory
 * slave device; for PIM, a local monitor device reached over TCP. Modbus tests write a JSON
 * profile into a temporary product folder and load it through IProfileServices. They then set up
 * and connect a ModbusConnection subclass whose master runs over an in-memory stream pair, while
 * RecordingStream keeps every frame the master sends so requests can be counted and compared. PIM
 * tests load a profile from the repository's Content or a written one and connect through
 * IConnectionServices. All tests share one lazily built container, so the profiles they load stay
 * registered across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Connectivity.Modbus;
using Modbus;
using Modbus.Device;
using Modbus.IO;
using ModbusDevice;
using PimDevice;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class ConnectivityTests
    {
        private static readonly Lazy<IContainer> container = new Lazy<IContainer>(() =>
        {
            var builder = new ContainerBuilder();
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            return builder.Build();
        });

        /// <summary>
        /// Low and High split register 10 into bit fields 0-3 and 4-7, and Next at 11 is adjacent
        /// so it can share a request. Far at 20 needs a request of its own, and Unmapped at 30 is
        /// not served by the device. Absent overrides the profile's Modbus ID 1 with 2, and Block
        /// covers the range 40-43 with a security level.
        /// </summary>
        private const string ModbusProfile = @"{ ""version"": ""1.0"", ""data"": {
            ""Name"": ""test_modbus_rtu"", ""DisplayName"": ""Test"", ""Bus"": ""Serial"", ""Protocol"": ""Modbus"", ""Content"": { ""ModbusId"": 1 },
            ""DeviceElements"": [
                { ""Name"": ""Low"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 10 }, ""Bits"": { ""Type"": ""range"", ""RangeValue"": { ""Min"": 0, ""Max"": 3 } } } },
                { ""Name"": ""High"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 10 }, ""Bits"": { ""Type"": ""range"", ""RangeValue"": { ""Min"": 4, ""Max"": 7 } } } },
                { ""Name"": ""Next"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 11 } } },
                { ""Name"": ""Far"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 20 } } },
                { ""Name"": ""Unmapped"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 30 } } },
                { ""Name"": ""Absent"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 10 }, ""ModbusId"": 2 } },
                { ""Name"": ""Block"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""range"", ""RangeValue"": { ""Min"": 40, ""Max"": 43 } }, ""Security"": ""service"" } } ] } }";

        /// <summary>
        /// Relay is a coil and Level a holding register, both at address 10.
        /// </summary>
        private const string DumpProfile = @"{ ""version"": ""1.0"", ""data"": {
            ""Name"": ""test_modbus_dump"", ""DisplayName"": ""Test"", ""Bus"": ""Serial"", ""Protocol"": ""Modbus"", ""Content"": { ""ModbusId"": 1 },
            ""DeviceElements"": [
                { ""Name"": ""Relay"", ""Content"": { ""RegisterType"": ""Coil"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 10 } } },
                { ""Name"": ""Level"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 10 } } },
                { ""Name"": ""Next"", ""Content"": { ""RegisterType"": ""Holding"", ""Address"": { ""Type"": ""single"", ""SingleValue"": 11 } } } ] } }";

        /// <summary>
        /// Uses lower-case keys. PhaseCurrents is a range element, read and written as all values
        /// of the "current" key at once.
        /// </summary>
        private const string PimRangeProfile = @"{ ""version"": ""1.0"", ""data"": {
            ""name"": ""test_pim_range"", ""displayName"": ""Test"", ""bus"": ""TCP"", ""protocol"": ""PimMonitor"",
            ""deviceElements"": [ { ""name"": ""PhaseCurrents"", ""content"": { ""propertyType"": ""Misc"", ""key"": ""current"", ""isRange"": true } } ] } }";

        [Fact]
        public async Task ModbusReadsAdjacentRegistersInOneFramedRequestAndMasksBitFields()
        {
            using (var line = await ConnectModbusAsync())
            {
                line.Registers[10] = 0x00A5;
                line.Registers[11] = 7;
                line.Registers[20] = 9;

                var values = await line.Connection.ReadAsync(new[] { "Low", "High", "Next", "Far" });

                // 0x00A5 gives 0x5 in bits 0-3 for Low and 0xA in bits 4-7 for High.
                Assert.Equal((ushort)0x5, values.Single(v => v.Name == "Low").Value);
                Assert.Equal((ushort)0xA, values.Single(v => v.Name == "High").Value);
                Assert.Equal((ushort)7, values.Single(v => v.Name == "Next").Value);
                Assert.Equal((ushort)9, values.Single(v => v.Name == "Far").Value);
                // Registers 10-11 in one request (with its CRC-16), register 20 in another.
                Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x0A, 0x00, 0x02, 0xE4, 0x09 }, line.Frames[0]);
                // Exactly two requests: one covering 10-11 and one for 20. Low, High and Next
                // therefore did not each cost a request.
                Assert.Equal(2, line.Frames.Count);
            }
        }

        [Fact]
        public async Task ModbusWriteChangesOnlyTheBitsOfItsElement()
        {
            using (var line = await ConnectModbusAsync())
            {
                line.Registers[10] = 0x00A5;

                // Bits 0-3 of 0x00A5 are cleared to give 0x00A0, then 3 is set, giving 0x00A3; the
                // upper bits are unchanged.
                Assert.True(await line.Connection.WriteAsync("Low", 3));

                Assert.Equal((ushort)0x00A3, line.Registers[10]);

                // A value wider than its 4-bit field changes no bit outside the field.
                Assert.True(await line.Connection.WriteAsync("Low", 0x13));
                // 0x13 is cut to its low four bits, 0x3, so the register is still 0x00A3.
                Assert.Equal((ushort)0x00A3, line.Registers[10]);
            }
        }

        [Fact]
        public async Task ModbusDumpHoldsTheRegistersOfTheProfile()
        {
            // A coil and a holding register share address 10; each register type has its own addresses.
            using (var line = await ConnectModbusAsync("test_modbus_dump", DumpProfile))
            {
                line.Coils[10] = true;
                line.Registers[11] = 7;

                var dump = await line.Connection.CreateDumpAsync();

                // The keys are the addresses 10 and 11 in order; only the holding register at 11
                // has its value checked.
                Assert.Equal(new object[] { (ushort)10, (ushort)11 }, dump.Keys);
                Assert.Equal((ushort)7, dump.GetValue((ushort)11));
            }
        }

        [Fact]
        public async Task ModbusReadFailuresDisconnectTheConnection()
        {
            // An exception reply (address 30 is not on the device) is a SlaveException.
            using (var line = await ConnectModbusAsync())
            {
                var exception = await Assert.ThrowsAsync<SlaveException>(() => line.Connection.ReadAsync(new[] { "Unmapped" }));
                // The code comes from the device's exception reply. The connection then
                // disconnects itself and raises Disconnected exactly once.
                Assert.Equal(2, exception.SlaveExceptionCode);
                Assert.False(line.Connection.IsConnected);
                Assert.Single(line.Disconnections);
            }

            // A silent device (nothing answers at Modbus ID 2) is asked twice, then the connection fails.
            using (var line = await ConnectModbusAsync())
            {
                var exception = await Assert.ThrowsAsync<DeviceConnectionFailedException>(() => line.Connection.ReadAsync(new[] { "Absent" }));
                Assert.Equal(DeviceConnectionFailure.NotResponding, exception.Failure);
                // The first byte of an RTU frame is the unit address, so this counts the frames
                // sent to ID 2. Each attempt ends when the 200 ms read timeout on the master's end
                // expires.
                Assert.Equal(2, line.Frames.Count(f => f[0] == 2));
                Assert.False(line.Connection.IsConnected);
                Assert.Single(line.Disconnections);
            }
        }

        [Fact]
        public async Task PimConnectionReadsElementsAfterPendingRepliesAndReadsLogs()
        {
            // The pim_001 profile of the repository's Content, a PIM monitor connection chosen by it, the stand-in PIM device.
            var meta = new TestProductMeta("pim_001", CommonServicesTests.FindContent().GetDirectory("Products").GetDirectory("pim_001"));
            // The Content profile maps element names such as FlowSetpoint and PhaseCurrent2 to the
            // device keys set below.
            await container.Value.Resolve<IProfileServices>().LoadProfileAsync(meta, "Default", BusType.TCP, ProtocolType.PimMonitor);
            using (var device = new PimMonitorDevice())
            {
                device.SetValue("Parameter", "flow_setpoint", null, "120.5");
                // The device gives two pending replies for this key before the value. That is why
                // three identical READ requests are counted below.
                device.SetPending("Parameter", "flow_setpoint", null, 2);
                // PhaseCurrent2 reads the value stored under index "1", as its 3.1 result shows.
                device.SetValue("Misc", "current", "1", "3.1");
                device.AddLogRow("Alarm", "60000", "Overheat", "Active");

                var connection = await container.Value.Resolve<IConnectionServices>().ConnectAsync(
                    new TestProduct(meta, "Default"), new TCPConnectionMethod { IPAddress = "127.0.0.1", Port = device.Port, BusType = BusType.TCP, Protocol = ProtocolType.PimMonitor });

                var values = await connection.ReadAsync(new[] { "FlowSetpoint", "PhaseCurrent2" });
                Assert.Equal(120.5, values.Single(v => v.Name == "FlowSetpoint").Value);
                Assert.Equal(3.1, values.Single(v => v.Name == "PhaseCurrent2").Value);
                // A null index appears as "-" in the request line.
                Assert.Equal(3, device.Requests.Count(r => r == "READ Parameter flow_setpoint -"));

                Assert.True(await connection.WriteAsync("FlowSetpoint", 130));
                // The device stores the written number as the text "130".
                Assert.Equal("130", device.GetValue("Parameter", "flow_setpoint", null));

                // Log columns are looked up by name, and each returned row is indexed by column
                // name.
                var row = connection.GetLogs("Alarm", new[] { new LogColumn("Alarm", LogColumnType.String), new LogColumn("Status", LogColumnType.String) }).Single();
                Assert.Equal("Overheat", row["Alarm"]);
                Assert.Equal("Active", row["Status"]);

                // Disconnecting before the device is disposed ends the session while the device is
                // still listening.
                await connection.DisconnectAsync();
            }
        }

        [Fact]
        public async Task PimRawDumpWritesARangeBackOnOneRequestLine()
        {
            var meta = WriteProductMeta("test_pim_range", ("Default", PimRangeProfile));
            await container.Value.Resolve<IProfileServices>().LoadProfileAsync(meta, "Default", BusType.TCP, ProtocolType.PimMonitor);
            using (var device = new PimMonitorDevice())
            {
                // Index "*" holds the whole range as comma-separated text.
                device.SetValue("Misc", "current", "*", "1.5,2.5");
                var connection = await container.Value.Resolve<IConnectionServices>().ConnectAsync(
                    new TestProduct(meta, "Default"), new TCPConnectionMethod { IPAddress = "127.0.0.1", Port = device.Port, BusType = BusType.TCP, Protocol = ProtocolType.PimMonitor });

                var dump = await connection.ReadRawDumpContentAsync(null);
                device.SetValue("Misc", "current", "*", "0,0");
                // After the device is zeroed, writing the dump back must restore "1.5,2.5". The
                // range element then reads as an array of two doubles.
                await connection.WriteRawDumpContentAsync(dump);

                Assert.Equal("1.5,2.5", device.GetValue("Misc", "current", "*"));
                Assert.Equal(new object[] { 1.5, 2.5 }, (object[])(await connection.ReadAsync(new[] { "PhaseCurrents" })).Single().Value);
                await connection.DisconnectAsync();
            }
        }

        [Fact]
        public async Task LoadingAProfileTwiceKeepsOneProfilePerVersion()
        {
            var profileServices = container.Value.Resolve<IProfileServices>();
            var meta = WriteProductMeta("test_twice", ("1.0", ModbusProfile), ("2.0", ModbusProfile));

            var first = await profileServices.LoadProfileAsync(meta, "1.0", BusType.Serial, ProtocolType.Modbus);
            var second = await profileServices.LoadProfileAsync(meta, "2.0", BusType.Serial, ProtocolType.Modbus);
            var again = await profileServices.LoadProfileAsync(meta, "2.0", BusType.Serial, ProtocolType.Modbus);

            // Loading the same version again returns the already loaded profile instead of adding
            // a second one.
            Assert.Same(second, again);
            Assert.Same(second, await profileServices.GetProfileByVersionAsync("test_twice", "2.0"));
            Assert.Same(first, await profileServices.GetProfileByVersionAsync("test_twice", "1.0"));
            // Profiles of a product are listed in load order.
            Assert.Equal(new[] { first, second }, profileServices.GetProfilesForProduct("test_twice"));
            Assert.Null(profileServices.FindMostCompatibleProfileForProduct("test_none", first));
            // Version 3.0 was never loaded, so no elements are found and nothing is thrown.
            Assert.Empty(profileServices.GetDeviceElements("test_twice", "3.0", new[] { "Low" }));
            var next = (ModbusDeviceElement)first["Next"];
            // A single address is stored as a range whose start and end are the same.
            Assert.Equal(((ushort)11, (ushort)11), (next.AddressStart, next.AddressEnd));
            // CloneProfile looks the profile up by its own Name, not by the product id used above.
            // The clone keeps each element's ID override, range and security.
            var clone = profileServices.CloneProfile("test_modbus_rtu", "copy", "Copy");
            Assert.Equal("copy", clone.Name);
            Assert.Equal((byte?)2, ((ModbusDeviceElement)clone["Absent"]).ModbusId);
            var block = (ModbusDeviceElement)clone["Block"];
            Assert.Equal(((ushort)40, (ushort)43, "service"), (block.AddressStart, block.AddressEnd, block.Security));
        }

        #region Helpers

        /// <summary>
        /// SetupAsync must come before ConnectAsync, since it gives the connection its product and
        /// profile. The serial path is never opened; OnConnectAsync below builds the master on the
        /// in-memory stream.
        /// </summary>
        private static async Task<ModbusLine> ConnectModbusAsync(string id = "test_modbus", string profile = ModbusProfile)
        {
            var line = new ModbusLine(await LoadProductAsync(id, "1.0", profile, BusType.Serial, ProtocolType.Modbus));
            await line.Connection.SetupAsync(line.Product, await container.Value.Resolve<IProfileServices>().GetProfileByVersionAsync(id, "1.0"),
                new SerialConnectionMethod { Path = "line" });
            await line.Connection.ConnectAsync();
            return line;
        }

        /// <summary>
        /// A Modbus RTU connection over an in-memory line to the stand-in device: the program's ModbusConnection
        /// with the master made on the line instead of on a serial port (which Mono cannot open).
        /// </summary>
        private class ModbusLine : IDisposable
        {
            /// <summary>
            /// Owned by the line and disposed with it, which ends the device side of the stream
            /// pair.
            /// </summary>
            private readonly ModbusRtuSlave slave;

            public ModbusLine(IProduct product)
            {
                Product = product;
                // The two ends are connected, so what the master writes the slave reads and the
                // reverse.
                InMemoryStreamResource.CreatePair(out var masterEnd, out var deviceEnd);
                // Without a short timeout, a request to an ID with no unit would block; 200 ms
                // keeps the silent-device test quick.
                masterEnd.ReadTimeout = 200;
                slave = new ModbusRtuSlave(deviceEnd);
                // Unit 1 matches the profile's default Modbus ID; no unit 2 is added, so Absent
                // gets no answer.
                var unit = slave.AddUnit(1);
                Registers = unit.HoldingRegisters;
                Coils = unit.Coils;
                // Only these addresses are present in the dictionary. Address 30 is left out, so
                // reading Unmapped gets an exception reply.
                foreach (var address in new ushort[] { 10, 11, 20 })
                {
                    Registers[address] = 0;
                }
                // Frames are recorded between the connection and the master's end, so they hold
                // exactly the requests the master sent.
                Connection = new StreamModbusConnection(new RecordingStream(masterEnd, Frames));
                Connection.Disconnected += async (sender, args) => Disconnections.Add(args.Reason);
            }

            public IProduct Product { get; }
            public Dictionary<ushort, ushort> Registers { get; }
            public Dictionary<ushort, bool> Coils { get; }
            public List<byte[]> Frames { get; } = new List<byte[]>();
            public List<DeviceDisconnectionReason> Disconnections { get; } = new List<DeviceDisconnectionReason>();
            public StreamModbusConnection Connection { get; }

            public void Dispose()
            {
                slave.Dispose();
            }
        }

        private class StreamModbusConnection : ModbusConnection
        {
            private readonly IStreamResource stream;

            public StreamModbusConnection(IStreamResource stream)
            {
                this.stream = stream;
            }

            protected override async Task OnConnectAsync(CancellationToken cancellationToken)
            {
                // modbusDevice is the base class's master; creating it here instead of on a serial
                // port is all that changes from the program's connection.
                modbusDevice = ModbusSerialMaster.CreateRtu(stream);
            }

            protected override async Task OnDisconnectAsync(DeviceDisconnectionReason reason)
            {
                // Clearing the master on disconnect is what makes IsConnected false after a
                // failure.
                modbusDevice = null;
            }
        }

        /// <summary>
        /// Passes every call through to the inner stream, and records each write as well.
        /// </summary>
        private class RecordingStream : IStreamResource
        {
            private readonly IStreamResource inner;
            private readonly List<byte[]> frames;

            public RecordingStream(IStreamResource inner, List<byte[]> frames)
            {
                this.inner = inner;
                this.frames = frames;
            }

            public int ReadTimeout { get => inner.ReadTimeout; set => inner.ReadTimeout = value; }
            public int WriteTimeout { get => inner.WriteTimeout; set => inner.WriteTimeout = value; }
            public void DiscardInBuffer() => inner.DiscardInBuffer();
            public int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);

            public void Write(byte[] buffer, int offset, int count)
            {
                // The written slice is copied, so later changes to the caller's buffer do not
                // change the recorded frame.
                frames.Add(buffer.Skip(offset).Take(count).ToArray());
                inner.Write(buffer, offset, count);
            }

            public void Dispose() => inner.Dispose();
        }

        private static async Task<IProduct> LoadProductAsync(string id, string version, string profile, BusType bus, ProtocolType protocol)
        {
            var meta = WriteProductMeta(id, (version, profile));
            await container.Value.Resolve<IProfileServices>().LoadProfileAsync(meta, version, bus, protocol);
            return new TestProduct(meta, version);
        }

        /// <summary>
        /// Uses a fixed folder per product id under the temp path, so reruns overwrite the same
        /// files. Each version gets a subfolder holding test.prf.json, and LoadProfileAsync picks
        /// it by version.
        /// </summary>
        private static TestProductMeta WriteProductMeta(string id, params (string Version, string Profile)[] profiles)
        {
            var directory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "dst-connectivity-tests", id));
            foreach (var profile in profiles)
            {
                Directory.CreateDirectory(Path.Combine(directory.FullName, profile.Version));
                File.WriteAllText(Path.Combine(directory.FullName, profile.Version, "test.prf.json"), profile.Profile);
            }
            return new TestProductMeta(id, directory);
        }

        /// <summary>
        /// Holds only the id and folder the profile service needs; the other members return empty
        /// or fixed values.
        /// </summary>
        private class TestProductMeta : IProductMeta
        {
            public TestProductMeta(string id, DirectoryInfo directory)
            {
                Id = id;
                Directory = directory;
            }

            public string Id { get; }
            public DirectoryInfo Directory { get; }
            public string Title => Id;
            public string Description => Id;
            public int Significance => 0;
            public bool AllowSerialNumberChange => false;
            public IConnectionPreset[] ConnectionPresets => new IConnectionPreset[0];
            public void Dispose() { }
        }

        /// <summary>
        /// Describes a product with no elements, alarms, layouts or sequences of its own. The
        /// profile loaded for its Meta and Version supplies all device elements.
        /// </summary>
        private class TestProduct : IProduct
        {
            public TestProduct(IProductMeta meta, string version)
            {
                Meta = meta;
                Version = version;
            }

            public string Id => Meta.Id;
            public IProductMeta Meta { get; }
            public string Version { get; }
            public string[] SerialNumberDeviceElementNames => new string[0];
            public string SerialNumberFormatting => null;
            public string Identification => null;
            public string[] IdentificationDeviceElementNames => new string[0];
            public string IdentificationFormatting => null;
            public bool IsAdapter => false;
            public string[] AdapterProductIds => new string[0];
            public string[] Versions => new[] { Version };
            public string SalesCode => null;
            public string SoftwareVersion { get; set; }
            public string SoftwareVersionFormatting { get; set; }
            public string[] SoftwareVersionDeviceElementNames => new string[0];
            public TimeSpan? HeartbeatInterval => null;
            public DeviceElementDefinition[] DeviceElements => new DeviceElementDefinition[0];
            public IDeviceRawDumpDefinition[] RawDumpDefinitions => new IDeviceRawDumpDefinition[0];
            public AlarmDefinition[] Alarms => new AlarmDefinition[0];
            public IEnumerable<IProductLayout> Layouts => new IProductLayout[0];
            public IEnumerable<AlarmIndicator> AlarmIndicators => new AlarmIndicator[0];
            public IEnumerable<AlarmResetter> AlarmResetters => new AlarmResetter[0];
            public IEnumerable<AlarmTable> AlarmTables => new AlarmTable[0];
            public IEnumerable<DeviceElementCondition> CompatibilityConditions => new DeviceElementCondition[0];
            public bool NoSerialNumber => false;
            public DeviceEventHandlerDefinition[] EventHandlers => new DeviceEventHandlerDefinition[0];
            public DeviceSequenceDefinition[] Sequences => new DeviceSequenceDefinition[0];
            public AlarmIndicator GetAlarmIndicator(string indicatorName) => null;
            public AlarmResetter GetAlarmResetter(string resetterName) => null;
            public AlarmTable GetAlarmTable(string tableName) => null;
            public void Dispose() { }
        }

        #endregion
    }
}
