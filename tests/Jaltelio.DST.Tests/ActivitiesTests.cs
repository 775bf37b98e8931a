using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Activities.Alarms.ViewModels;
using Jaltelio.DST.Activities.Commands.ViewModels;
using Jaltelio.DST.Activities.Configuration.ViewModels;
using Jaltelio.DST.Activities.Display.ViewModels;
using Jaltelio.DST.Activities.Graphs.ViewModels;
using Jaltelio.DST.Activities.Messages.ViewModels;
using Jaltelio.DST.Activities.ViewLogs.ViewModels;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Versioning;
using Newtonsoft.Json;
using PimDevice;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class ActivitiesTests
    {
        /// <summary>
        /// A definition or resource provider counts as a plug-in's only if its type's assembly name
        /// is in this list. The resource test expects exactly one provider for each of these seven
        /// names.
        /// </summary>
        private static readonly string[] activityAssemblies =
        {
            "Jaltelio.DST.Activities.Graphs", "Jaltelio.DST.Activities.Alarms", "Jaltelio.DST.Activities.Commands",
            "Jaltelio.DST.Activities.Configuration", "Jaltelio.DST.Activities.Display", "Jaltelio.DST.Activities.Messages",
            "Jaltelio.DST.Activities.ViewLogs",
        };

        /// <summary>
        /// Only usages with these ids are checked in a layout; activities placed under any other id
        /// are skipped.
        /// </summary>
        private static readonly string[] activityIds = { "graph", "alarms", "commands", "configuration", "display", "messages", "view-logs" };

        /// <summary>
        /// Built on first use and shared by the layout and resource tests. The live tests get their
        /// own container from DeviceTests.StartAsync, so no service state passes between the two
        /// kinds of test.
        /// </summary>
        private static readonly Lazy<IContainer> container = new Lazy<IContainer>(() =>
        {
            var builder = new ContainerBuilder();
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            return builder.Build();
        });

        /// <summary>
        /// Walks a layout contract depth-first: a container's own activity comes first, when it has
        /// one, then the activities of its child containers in order, recursively.
        /// </summary>
        private static IEnumerable<ActivityUsageContract> GetActivities(ProductLayoutContainerContract container)
        {
            return new[] { container.Activity }.Where(a => a != null).Concat(container.Containers.OrEmpty().SelectMany(GetActivities));
        }

        // The product layouts place the activities by id with their parameters: each id is a definition found by the scan,
        // and each parameter is one the definition's parameters take.
        [Theory]
        [InlineData("concertor_6020")]
        [InlineData("pim_001")]
        public void ProductLayoutsPlaceTheActivitiesOfThePlugIns(string productId)
        {
            // For example, productId pim_001 gives
            // <content>/Products/pim_001/Default/pim_001.pl.json.
            var layoutFile = Path.Combine(CommonServicesTests.FindContent().FullName, "Products", productId, "Default", productId + ".pl.json");
            var layout = container.Value.Resolve<IVersioningServices>().LoadContract<ProductLayoutContract>(layoutFile);
            var activityServices = container.Value.Resolve<IActivityServices>();
            // With MissingMemberHandling.Error, ToObject throws on any JSON property the
            // parameters type has no member for. A misspelt parameter in a layout therefore fails
            // the test instead of being dropped silently.
            var strict = JsonSerializer.Create(new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });

            var placed = GetActivities(layout.Root)
                .Where(a => activityIds.Contains(a.ActivityId))
                .Select(a => (usage: a, definition: activityServices.GetActivityDefinition(a.ActivityId)))
                .ToArray();

            // Checks both directions over the two inline cases: pim_001 must place view-logs (true
            // == true) and concertor_6020 must not (false == false).
            Assert.Equal(productId == "pim_001", placed.Any(a => a.usage.ActivityId == "view-logs"));  // only a PIM connection has logs
            foreach (var (usage, definition) in placed)
            {
                // The message is the activity id, so a failure names the layout entry whose id the
                // scan gave no definition for.
                Assert.True(definition != null, usage.ActivityId);
                Assert.Contains(definition.GetType().Assembly.GetName().Name, activityAssemblies);
                // A usage without parameters yields null here, which the next assert accepts.
                // Otherwise the JSON is converted to the definition's own ParametersType.
                var parameters = usage.Parameters?.ToObject(definition.ParametersType, strict);
                Assert.True(parameters == null || definition.ParametersType.IsInstanceOfType(parameters), usage.Id);
                // The help file follows the definition id; an id of alarms must name
                // Activities/alarms.hlp.
                Assert.Equal($"Activities/{definition.Id}.hlp", definition.HelpContent);
            }
        }

        // Each plug-in adds its data templates and styling to the application resources: the pack URIs its provider
        // gives name pages compiled into its own assembly.
        [Fact]
        public void PlugInsProvideTheirViewsAsResourceDictionaries()
        {
            // Resolving an array returns every registered provider. Only those whose type lives in
            // one of the plug-in assemblies are kept.
            var providers = container.Value.Resolve<IResourceDictionaryProvider[]>()
                .Where(p => activityAssemblies.Contains(p.GetType().Assembly.GetName().Name))
                .ToArray();

            // One provider per plug-in assembly: a missing or duplicated registration changes the
            // count.
            Assert.Equal(activityAssemblies.Length, providers.Length);
            foreach (var provider in providers)
            {
                var assembly = provider.GetType().Assembly;
                var assemblyName = assembly.GetName().Name;
                var pages = new HashSet<string>();
                // WPF compiles a XAML page into the assembly's <name>.g.resources as BAML, keyed
                // by its lowercase relative path. The page keys are collected so that each URI can
                // be matched against them.
                using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assemblyName + ".g.resources")))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        pages.Add((string)entry.Key);
                    }
                }

                var uris = provider.GetResourceDictionaryUris().ToArray();
                // Every plug-in provider must give exactly two dictionary URIs.
                Assert.Equal(2, uris.Length);
                foreach (var uri in uris)
                {
                    var prefix = $"/{assemblyName};component/";
                    Assert.StartsWith(prefix, uri.AbsolutePath);
                    // Strips the component prefix, swaps the extension and lowercases to match the
                    // resource keys. For example, a URI path ending in
                    // ;component/Views/Templates.xaml must appear as views/templates.baml.
                    Assert.Contains(Path.ChangeExtension(uri.AbsolutePath.Substring(prefix.Length), ".baml").ToLowerInvariant(), pages);
                }
            }
        }

        /// <summary>
        /// Same depth-first walk as GetActivities, but over the loaded layout model, so that a
        /// usage can be found by id on a generated device.
        /// </summary>
        private static IEnumerable<ActivityUsage> GetUsages(IProductLayoutContainer container)
        {
            return new[] { container.ActivityUsage }.Where(u => u != null).Concat(container.Containers.OrEmpty().SelectMany(GetUsages));
        }

        /// <summary>
        /// Wraps a synchronous condition so that both overloads share one polling loop.
        /// </summary>
        private static Task WaitUntilAsync(Func<bool> condition) => WaitUntilAsync(() => Task.FromResult(condition()));

        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), and stops as soon as the
        /// condition holds. It then evaluates the condition once more inside Assert.True, so a
        /// condition that never holds, or flips back, fails the test rather than timing out
        /// quietly.
        /// </summary>
        private static async Task WaitUntilAsync(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 50 && !await condition(); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(await condition());
        }

        /// <summary>
        /// Reads one element back from the simulator as a raw device number, compared exactly as a
        /// double. For example, MaxSpeed 45.5 is stored as 455. Single throws unless exactly one
        /// value comes back.
        /// </summary>
        private static async Task<bool> HasRawValueAsync(ISimulator simulator, string name, double value) => Convert.ToDouble((await simulator.ReadValuesAsync(new[] { name })).Single().Value) == value;

        // Connects a simulated concertor_6020 (or pim_001 through the PIM stand-in) as the connect dialog does and places the
        // activity usage as the device page does.
        private static async Task RunWithActivityAsync<TViewModel>(string usageId, Func<IContainer, ISimulator, TViewModel, Task> test, Func<ISimulator, IDevice, Task> prepare = null, PimMonitorDevice pim = null)
            where TViewModel : ActivityViewModel
        {
            var root = DeviceTests.NewUserDataRoot();
            var container = await DeviceTests.StartAsync(root);
            var products = container.Resolve<IProductServices>();
            var product = products.GetProductMeta(pim == null ? "concertor_6020" : "pim_001");
            await products.CreateProduct(product, "Default");
            // Only the concertor gets a simulator. With a PIM the simulator stays null and the
            // test delegate receives null, so PIM tests must not use it.
            var simulator = pim == null ? await container.Resolve<ISimulationServices>().CreateSimulatorAsync("activities", "concertor_6020") : null;
            var devices = container.Resolve<IDeviceServices>();
            try
            {
                var method = pim == null
                    ? new SerialConnectionMethod { IsSimulated = true, SerialNumber = simulator.SerialNumber, SimulatorName = "activities", BusType = BusType.Serial, Protocol = ProtocolType.Modbus }
                    : (ConnectionMethod)new TCPConnectionMethod { IPAddress = "127.0.0.1", Port = pim.Port, BusType = BusType.TCP, Protocol = ProtocolType.PimMonitor };
                var device = await devices.GenerateDeviceAsync(product, method.BusType, method.Protocol, method, CancellationToken.None);

                // prepare runs after the device exists but before the view model does, so any
                // state it sets, such as an active alarm, is already there when the activity first
                // reads. Without prepare, a completed task is awaited.
                await (prepare?.Invoke(simulator, device) ?? Task.CompletedTask);

                // Single requires the usage id to occur exactly once across all of the product's
                // layouts.
                var usage = device.Product.Layouts.SelectMany(l => GetUsages(l.RootContainer)).Single(u => u.Id == usageId);
                var viewModel = container.Resolve<FrameworkTests.HostViewModel>().Create<TViewModel>(usage);
                // SetupAsync binds the view model to the device and runs before ActivateAsync; the
                // test delegate sees the view model only after both.
                await viewModel.SetupAsync(device);
                await viewModel.ActivateAsync();

                await test(container, simulator, viewModel);
                viewModel.Dispose();
            }
            finally
            {
                // Cleanup runs even when the test fails: devices are deleted first, then the
                // simulator if there is one, then the container. The user-data folder is deleted
                // last and recursively.
                await devices.DeleteAllDevicesAsync();
                if (simulator != null)
                {
                    await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(simulator);
                }
                container.Dispose();
                Directory.Delete(root, true);
            }
        }

        // One button per configured command, enabled while connected and its conditions hold; executing raises the device event.
        [Fact]
        public async Task CommandsRaiseTheirDeviceEventWhileTheirConditionsHold()
        {
            await RunWithActivityAsync<CommandsActivityViewModel>("commands", async (container, simulator, commands) =>
            {
                // The commands usage configures two commands; the first one is the flush command.
                Assert.Equal(2, commands.CommandViewModels.Count());
                var flush = commands.CommandViewModels.First();
                // A button's enabled state is updated asynchronously after connecting, so it is
                // polled for.
                await WaitUntilAsync(() => flush.IsEnabled);

                flush.ExecuteCommand.Execute(null);
                // Executing the command writes raw value 1 to FlushRequest in the simulator.
                await WaitUntilAsync(() => HasRawValueAsync(simulator, "FlushRequest", 1));

                // Its condition: the pump is not running.
                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("RunCommand", 1) });
                // Writing RunCommand 1 starts the pump, which breaks flush's condition, so its
                // button must disable.
                await WaitUntilAsync(() => !flush.IsEnabled);

                await commands.Device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
                // Checked right after the awaited disconnect, without polling: once disconnected,
                // the second button is disabled whatever its conditions are.
                Assert.False(commands.CommandViewModels.Last().IsEnabled);
            });
        }

        // The device's active alarms are listed; reset runs the product's resetters and logs it.
        [Fact]
        public async Task AlarmsListTheActiveAlarmsAndResetThroughTheResetters()
        {
            await RunWithActivityAsync<AlarmsActivityViewModel>("alarms", async (container, simulator, alarms) =>
            {
                // prepare already set AlarmCode 2, so exactly one alarm is listed when the
                // activity first activates.
                var alarm = alarms.AlarmViewModels.Single();
                Assert.True(alarm.IsActive);
                Assert.Equal(alarms.Device.Alarms.Single(a => a.CurrentCode != null).CurrentCode.Title, alarm.Title);

                // A new code of the listed alarm gives it a new title, and the view is told so.
                var titleChanged = false;
                // The |= keeps the flag true once any Title change has been seen, even if later
                // events concern other properties.
                alarm.PropertyChanged += (s, e) => titleChanged |= e.PropertyName == nameof(alarm.Title);
                // Code 3 of the same alarm must replace the title in place, on the same view
                // model, rather than add a second entry.
                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("AlarmCode", 3) });
                await WaitUntilAsync(() => titleChanged);
                Assert.Equal("High water level", alarm.Title);

                alarms.ResetCommand.Execute(null);
                // Reset writes AlarmReset 1 through the product's resetters and marks the listed
                // alarm as manually reset.
                await WaitUntilAsync(() => HasRawValueAsync(simulator, "AlarmReset", 1));
                Assert.True(alarm.IsManuallyReset);
                var resets = new EventLogQuery();
                // Filters the event log by the reset item's type id. The item is written
                // asynchronously, so the query is repeated until it finds one.
                resets.TypeIds.Add(ResetAlarmsEventLogItemType.TypeId);
                await WaitUntilAsync(() => container.Resolve<IEventLogServices>().FindItems(resets).Any());
            },
            async (simulator, device) =>
            {
                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("AlarmCode", 2) });
                // Waits until the device itself reports an alarm code, so the activity starts with
                // an active alarm.
                await WaitUntilAsync(() => device.Alarms.Any(a => a.CurrentCode != null));
            });
        }

        // The configured elements become a form with their captions, units, ranges and options; an edit is submitted to the device.
        [Fact]
        public async Task ConfigurationSubmitsAnEditToTheDevice()
        {
            await RunWithActivityAsync<ConfigurationActivityViewModel>("configuration", async (container, simulator, configuration) =>
            {
                // The form properties come back in the order the usage configures them.
                var properties = ((IFormPropertyProvider)configuration).GetFormProperties().Cast<DeviceElementFormProperty>().ToArray();
                Assert.Equal(new[] { "MaxSpeed", "MinSpeed", "RampTime", "ControlMode", "BuzzerEnabled" }, properties.Select(p => p.Name));

                // A pattern makes every element it matches configurable.
                configuration.Model.Parameters["deviceElements"] = new Newtonsoft.Json.Linq.JArray("M..Speed");
                var patterned = container.Resolve<FrameworkTests.HostViewModel>().Create<ConfigurationActivityViewModel>(configuration.Model);
                await patterned.SetupAsync(configuration.Device);
                Assert.Equal(new[] { "MaxSpeed", "MinSpeed" }, ((IFormPropertyProvider)patterned).GetFormProperties().Select(p => p.Name));
                patterned.Dispose();

                var maxSpeed = properties[0];
                Assert.Equal(("Maximum speed", "Hz", "Speed"), (maxSpeed.Caption, maxSpeed.Unit, maxSpeed.Category));
                // MaxSpeed must carry its range of 10 to 60 and the format F1, which shows one
                // decimal.
                Assert.Equal((10.0, 60.0, "F1"), ((double)maxSpeed.MinValue, (double)maxSpeed.MaxValue, maxSpeed.Formatting));
                // The form shows the scaled value (50.0), not the raw device number.
                Assert.Equal(50.0, maxSpeed.Value);
                Assert.Equal(new[] { "Adaptive", "Level" }, properties[3].Options.Cast<SelectableOption<int>>().Select(o => o.Caption));
                // Nothing has been edited yet, so there is nothing to submit.
                Assert.False(configuration.SubmitCommand.CanExecute(null));

                // An edit made elsewhere (another editor of the element) shows in the form.
                maxSpeed.DeviceElement.EditedValue = 40.0;
                // The form property reads through to the device element, so a value set on the
                // element directly shows in the form.
                Assert.Equal(40.0, maxSpeed.Value);

                maxSpeed.Value = 45.5;
                // Only the edited element counts as modified.
                Assert.Equal(new[] { "MaxSpeed" }, configuration.ModifiedElements.Select(e => e.Name));
                Assert.True(configuration.SubmitCommand.CanExecute(null));
                configuration.SubmitCommand.Execute(null);
                // The submitted 45.5 must arrive as raw 455, which means the element is scaled by
                // ten.
                await WaitUntilAsync(() => HasRawValueAsync(simulator, "MaxSpeed", 455));
            });
        }

        // Each configured element shows the value read from the device, formatted with the element's decimals.
        [Fact]
        public async Task DisplayShowsTheFormattedValuesOfItsElements()
        {
            await RunWithActivityAsync<DisplayActivityViewModel>("display", async (container, simulator, display) =>
            {
                var elements = display.CategoryViewModels.SelectMany(c => c.ElementViewModels).ToArray();
                // Elements are listed across categories in the configured order.
                Assert.Equal(new[] { "MotorSpeed", "MotorCurrent", "Temperature", "OperatingHours", "AlarmCode" }, elements.Select(e => e.DeviceElement.Name));
                Assert.Equal(("Motor current", "A"), (elements[1].Caption, elements[1].Unit));

                // Raw 310 must show as 3.10 (two decimals) and raw -125 as -12.5 (one decimal),
                // each element using its own decimals.
                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("MotorCurrent", 310), new DeviceElementValue("Temperature", -125) });
                await WaitUntilAsync(() => elements[1].CurrentValue == "3.10" && elements[2].CurrentValue == "-12.5");
            });
        }

        // Each update reads the graphed elements and appends the value read as a point of the element's series.
        [Fact]
        public async Task GraphGainsAPointPerUpdate()
        {
            await RunWithActivityAsync<GraphActivityViewModel>("graph", async (container, simulator, graph) =>
            {
                Assert.Equal(new[] { "Motor speed", "Temperature" }, graph.Axes.Select(a => a.Title));
                // Series 1 holds the second graphed element. Each point's Y is read through
                // reflection of a public field named Y, and NaN points, the gaps, are dropped.
                double[] Values() => graph.SeriesCollection[1].Values.Cast<object>().Select(p => (double)p.GetType().GetField("Y").GetValue(p)).Where(y => !double.IsNaN(y)).ToArray();

                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("Temperature", 421) });
                // Raw 421 is 42.1 after scaling; the comparison allows a tolerance because of
                // floating point.
                await WaitUntilAsync(() => Values().Any(v => Math.Abs(v - 42.1) < 1e-9));
                var count = Values().Length;
                // Waits for the next update, which must add exactly one point. The value is
                // unchanged, so the new last point is still 42.1.
                await WaitUntilAsync(() => Values().Length > count);
                Assert.Equal(count + 1, Values().Length);
                Assert.Equal(42.1, Values().Last(), 9);

                // Set up without graphs, the activity still follows the device's session closing and its connecting.
                var usage = container.Resolve<ActivityUsage>();
                // A new usage loaded with the same definition but with no parameters, so no graph
                // is configured.
                usage.Load(new ActivityUsageContract { Id = "no-graphs", Mode = ActivityMode.Page }, graph.Model.ActivityDefinition);
                var noGraphs = container.Resolve<FrameworkTests.HostViewModel>().Create<GraphActivityViewModel>(usage);
                await noGraphs.SetupAsync(graph.Device);
                // The test passes if this disconnect and reconnect, with the unconfigured view
                // model still set up, complete without an exception.
                await graph.Device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
                await graph.Device.ReconnectAsync();
                noGraphs.Dispose();
            });
        }

        // A message shows only while its conditions hold: the alarm message comes with an alarm code and goes when it clears,
        // and the view is told so (the activity's periodic refresh).
        [Fact]
        public async Task MessagesShowOnlyWhileTheirConditionsHold()
        {
            await RunWithActivityAsync<MessagesActivityViewModel>("messages", async (container, simulator, messages) =>
            {
                // The first message is the status message, the last one the alarm message.
                var status = messages.MessageElementViewModels.First();
                var alarm = messages.MessageElementViewModels.Last();
                bool? shown = null;
                // shown keeps the last IsAvailable value the view was told; other property changes
                // leave it as it is. It starts null so that no report is assumed before one
                // arrives.
                alarm.PropertyChanged += (s, e) => shown = e.PropertyName == nameof(alarm.IsAvailable) ? alarm.IsAvailable : shown;
                await WaitUntilAsync(() => status.IsAvailable);
                // With no alarm code written yet, the alarm message must be hidden.
                Assert.False(alarm.IsAvailable);

                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("AlarmCode", 2) });
                await WaitUntilAsync(() => shown == true);
                Assert.Equal("An alarm is active: see Alarms.", alarm.CurrentValue);

                await simulator.WriteValuesAsync(new[] { new DeviceElementValue("AlarmCode", 0) });
                // AlarmCode 0 clears the alarm, and the view must be told the message is gone.
                await WaitUntilAsync(() => shown == false);
            });
        }

        // The log's rows as the device returns them, in the configured columns, newest first as the usage asks (reverse).
        [Fact]
        public async Task ViewLogsListsTheRowsTheDeviceReturns()
        {
            using (var pim = DeviceTests.NewPimDevice("2"))
            {
                // The first field counts milliseconds since 1970-01-01, so 120000 (120 s) shows as
                // 00:02:00. The rows are added oldest first.
                pim.AddLogRow("Alarm", "60000", "Overheat", "Active");
                pim.AddLogRow("Alarm", "120000", "Overheat", "Cleared");

                await RunWithActivityAsync<ViewLogsActivityViewModel>("alarm-log", async (container, simulator, logs) =>
                {
                    Assert.Equal(new[] { "Time", "Alarm", "Status" }, logs.Columns.Select(c => c.Header));
                    Assert.Equal(new[] { "Timestamp", "Alarm", "Status" }, logs.Columns.Select(c => c.Property));
                    // Added as Active then Cleared, the rows are listed as Cleared then Active.
                    Assert.Equal(new object[] { "Cleared", "Active" }, logs.LogItems.Select(i => i["Status"]));
                    Assert.Equal("1970-01-01 00:02:00", logs.LogItems.First()["Timestamp"]);
                },
                pim: pim);
            }
        }
    }
}
