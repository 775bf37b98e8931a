/*
 * Checks the framework's product model and view-model plumbing against the concertor_6020 product
 * files in the content folder. One lazily built container, registered from the Jaltelio
 * assemblies, is shared by every test. It resolves versioning services, element definitions, alarm
 * tables, event log types and the host view model. Element tests wrap each loaded definition in a
 * DeviceElement whose values live in a dictionary shared by all elements, so references between
 * elements resolve against it. Activity and alert tests use small local doubles: a proxy that
 * records IDevice event subscriptions, an alert provider whose alerts can change, and an exported
 * test activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.UI.ViewModels;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Versioning;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Built on first use and kept for the rest of the test run. It registers a catalog of the
        /// types found in assemblies whose names match ^Jaltelio.*$.
        /// </summary>
        private static readonly Lazy<IContainer> container = new Lazy<IContainer>(() =>
        {
            var builder = new ContainerBuilder();
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            return builder.Build();
        });

        /// <summary>
        /// Product files sit under Products/concertor_6020/Default in the content folder, named
        /// concertor_6020 plus an extension such as .pd.json, .pc.json or .alm.json.
        /// </summary>
        private static string ProductFile(string extension) =>
            Path.Combine(CommonServicesTests.FindContent().FullName, "Products", "concertor_6020", "Default", "concertor_6020" + extension);

        private static T LoadContract<T>(string extension) =>
            container.Value.Resolve<IVersioningServices>().LoadContract<T>(ProductFile(extension));

        private static Dictionary<string, DeviceElement> LoadElements(Dictionary<string, object> values)
        {
            // Each element gets its own definition, resolved from the container and loaded from
            // its contract, but all of them share the given values dictionary. A test steers what
            // every element reads by changing that one dictionary.
            return LoadContract<ProductContract>(".pd.json").DeviceElements.ToDictionary(c => c.Name, c =>
            {
                var definition = container.Value.Resolve<DeviceElementDefinition>();
                definition.Load(c);
                return new DeviceElement(definition, values);
            });
        }

        // Product elements as the device keeps them: values by element name.
        private class DeviceElement : DeviceElementBase
        {
            /// <summary>
            /// The dictionary shared by every element of one LoadElements call. A lookup of another
            /// element's name finds its value, and a write by one element is seen by the rest.
            /// </summary>
            private readonly Dictionary<string, object> values;

            public DeviceElement(DeviceElementDefinition definition, Dictionary<string, object> values)
                : base(definition)
            {
                this.values = values;
            }

            public override object CurrentValue
            {
                // The element's own value is the entry under its name, read through the same
                // lookup as other elements, so a missing name gives null.
                get => this.GetOtherDeviceElementValue(this.Name);
                set => this.values[this.Name] = value;
            }

            /// <summary>
            /// Exposes the base class's composed value both ways, so a test can read the mapped
            /// result and write one back into the referenced elements.
            /// </summary>
            public object ComposedValue
            {
                get => this.GetComposedValue();
                set => this.SetComposedValue(value);
            }

            protected override object GetOtherDeviceElementValue(string elementName) => this.values.TryGetValue(elementName, out var value) ? value : null;

            protected override void SetOtherDeviceElementValue(string elementName, object value) => this.values[elementName] = value;
        }

        [Fact]
        public void ElementDefinitionsAreMadePerElementAndTranslated()
        {
            var elements = LoadElements(new Dictionary<string, object>());

            // Separate definition instances per element show that none is shared; the title comes
            // back translated.
            Assert.NotSame(elements["MaxSpeed"].Definition, elements["MinSpeed"].Definition);
            Assert.Equal("Maximum speed", elements["MaxSpeed"].Title);
            Assert.Equal(DeviceElementAccess.ReadOnly, elements["ProductCode"].Access);
            Assert.Equal(typeof(int), elements["ControlMode"].ClrType);
            Assert.Equal(2, elements["ControlMode"].Options.Count());
        }

        [Fact]
        public void ElementValuesAreScaledInvertedAndBounded()
        {
            var values = new Dictionary<string, object> { ["MaxSpeed"] = 45.5 };
            var elements = LoadElements(values);
            var maxSpeed = elements["MaxSpeed"];

            // MaxSpeed's raw 500 comes out as 50.0, a factor of 0.1, whether passed as int or
            // ushort. Reversing 50.0 gives 500 only to six decimals, because floating-point
            // scaling need not be exact.
            Assert.Equal(50.0, maxSpeed.ApplyModifiers(500));
            Assert.Equal(50.0, maxSpeed.ApplyModifiers((ushort)500));
            Assert.Equal(500.0, (double)maxSpeed.ApplyModifiers(50.0, reverse: true), 6);
            // As a signed 16-bit value the ushort 0xFFF1 is -15, and the expected -1.5 shows
            // Temperature scales it by 0.1. The raw bits are therefore read as signed.
            Assert.Equal(-1.5, elements["Temperature"].ApplyModifiers((ushort)0xFFF1));
            Assert.Equal(1, maxSpeed.DecimalCount);
            Assert.Equal(10.0, maxSpeed.MinValue);
            Assert.Equal(60.0, maxSpeed.MaxValue);
            // MinSpeed's maximum equals the 45.5 stored for MaxSpeed, so that limit is taken from
            // the other element's current value.
            Assert.Equal(45.5, elements["MinSpeed"].MaxValue);

            // A definition built by hand: Inverted flips a boolean, and a constant scaling of 0.01
            // is expected to give two decimals and a real value type.
            var inverted = container.Value.Resolve<DeviceElementDefinition>();
            inverted.Load(new DeviceElementDefinitionContract
            {
                Name = "Stopped",
                Inverted = true,
                Scaling = new DeviceElementPropertyContract { Type = DeviceElementPropertyType.Constant, Value = 0.01 }
            });
            var stopped = new DeviceElement(inverted, values);
            Assert.Equal(false, stopped.ApplyModifiers(true));
            Assert.Equal(2, stopped.DecimalCount);
            Assert.Equal(DeviceElementValueType.Real, stopped.ValueType);
        }

        [Fact]
        public void ComposedElementMapsOtherElements()
        {
            var values = new Dictionary<string, object> { ["RunCommand"] = false };
            var status = LoadElements(values)["StatusMessage"];

            // The status text is composed from RunCommand: false maps to the stopped text and true
            // to the running one.
            Assert.Equal("#u_900004|Pump stopped", status.ComposedValue);
            values["RunCommand"] = true;
            Assert.Equal("#u_900003|Pump running", status.ComposedValue);

            values["RunCommand"] = false;
            // Writing the running text back maps in reverse and sets RunCommand to true;
            // RunCommand is the only element it references directly.
            status.ComposedValue = "#u_900003|Pump running";
            Assert.Equal(true, values["RunCommand"]);
            Assert.Equal(new[] { "RunCommand" }, status.GetDirectlyReferencedDeviceElementNames());
        }

        [Fact]
        public void LookupPropertyPicksTheNarrowestMatchingCase()
        {
            // The two cases overlap from 90 to 100. A minimum is exclusive unless isMinInclusive
            // is set, so 0 falls outside the first case.
            var contract = JObject.Parse(@"{
                'type': 'Lookup', 'input': { 'type': 'Reference', 'element': 'Level' },
                'cases': [
                    { 'min': { 'type': 'Constant', 'value': 0 }, 'max': { 'type': 'Constant', 'value': 100 }, 'isMaxInclusive': true, 'output': { 'type': 'Constant', 'value': 'normal' } },
                    { 'min': { 'type': 'Constant', 'value': 90 }, 'max': { 'type': 'Constant', 'value': 100 }, 'isMinInclusive': true, 'isMaxInclusive': true,
                      'output': { 'type': 'Calculation', 'expression': { 'operator': 'Multiply', 'operands': [ { 'type': 'Reference', 'element': 'Level' }, { 'type': 'Constant', 'value': 2 } ] } } }
                ],
                'default': { 'type': 'Constant', 'value': 'out of range' } }").ToObject<DeviceElementPropertyContract>();
            var property = new DeviceElementProperty(contract);
            object level = null;
            // Each call builds a new resolver whose lookup gives the local level for Level and
            // null for any other name, so changing level changes the next result.
            object Resolve() => new DeviceElementPropertyResolver(property, name => name == "Level" ? level : null).GetValue();

            // 50 lies only in the first range, giving "normal". 95 lies in both, so the narrower
            // case wins and computes 95 × 2 = 190.0. 0 is excluded by the first case's exclusive
            // minimum and lies below the second case, so the default applies.
            level = 50;
            Assert.Equal("normal", Resolve());
            level = 95;
            Assert.Equal(190.0, Resolve());
            level = 0;
            Assert.Equal("out of range", Resolve());
            level = "high";
            // A text input cannot be matched against the numeric bounds, so resolving throws with
            // the shown message prefix.
            Assert.StartsWith("Property of type 'Lookup' has an input", Assert.Throws<DeviceElementPropertyResolveException>(() => Resolve()).Message);
            Assert.Equal(new[] { "Level" }, property.GetReferencedDeviceElementNames());
        }

        [Fact]
        public void ConditionsTakeElementAndValueAsOperands()
        {
            // The first sub-condition uses the short form, an element and a value. Loading turns
            // it into a Reference left operand and a Constant right operand.
            var condition = new DeviceElementCondition(JObject.Parse(@"{ 'operator': 'And', 'conditions': [
                { 'element': 'AlarmCode', 'operator': 'NotEqual', 'value': 0 },
                { 'left': { 'type': 'Reference', 'element': 'MotorSpeed' }, 'operator': 'GreaterThanOrEqual', 'right': { 'type': 'Reference', 'element': 'MinSpeed' } } ] }")
                .ToObject<DeviceElementConditionContract>());

            Assert.Equal(DeviceElementConditionOperator.And, condition.Operator);
            Assert.Equal(DeviceElementPropertyType.Reference, condition.Conditions[0].LeftOperand.Type);
            // Json.NET reads the integer 0 as a long, so the constant holds 0L rather than an int.
            Assert.Equal(0L, condition.Conditions[0].RightOperand.Value);
            // Names are gathered from both sub-conditions and from both sides of the comparison;
            // sorting makes the check independent of their order.
            Assert.Equal(new[] { "AlarmCode", "MinSpeed", "MotorSpeed" }, condition.GetReferencedDeviceElementNames().OrderBy(n => n));
        }

        [Fact]
        public void HandlersSequencesAndRawDumpsLoadFromTheProductComplement()
        {
            var complement = LoadContract<ProductContract>(".pc.json");
            // The reset-alarms handler names its sequence. That sequence's only step logs a
            // message, sets AlarmReset to true with a forced update, and then waits 500 ms.
            var handler = new DeviceEventHandlerDefinition(complement.EventHandlers.First(h => h.Event == "reset-alarms"));
            var sequence = new DeviceSequenceDefinition(null, complement.Sequences.Single(s => s.Id == handler.SequenceName));
            var step = sequence.Steps.Single();
            var leaveForcedOff = new DeviceSequenceDefinition(null, complement.Sequences.Single(s => s.Id == "leave-forced-off")).Steps.Single();
            // The complement holds exactly one raw dump, a Modbus definition whose holding
            // registers are 10 through 14.
            var rawDump = new ModbusDeviceRawDumpDefinition(complement.RawDumps.Single());

            Assert.Equal("Resetting alarms", step.PreLogMessage);
            Assert.Equal(TimeSpan.FromMilliseconds(500), step.PostDelay);
            Assert.Equal("AlarmReset", step.Setters.Single().ElementName);
            Assert.Equal(true, step.Setters.Single().Value.Value);
            Assert.True(step.Setters.Single().ForceUpdate);
            Assert.Equal("ForcedOff", leaveForcedOff.Conditions.Single().LeftOperand.Element);
            Assert.Equal(new ushort[] { 10, 11, 12, 13, 14 }, rawDump.Holding.Select(r => r.Address));
            Assert.Equal(ProtocolType.Modbus, rawDump.Protocol);
        }

        [Fact]
        public void AlarmTableResolvesCodesToTitles()
        {
            var alarms = LoadContract<ProductAlarmsContract>(".alm.json");
            var table = container.Value.Resolve<AlarmTable>();
            // Set up from the table named alarms: code 2 has a title and a display code, code 9 is
            // marked ignored, and code 5 has no entry, so GetCode returns null for it.
            table.Setup(alarms.Tables.Single(t => t.Name == "alarms"));

            Assert.Equal("Motor overtemperature", table.GetCode(2).Title);
            Assert.Equal("A02", table.GetCode(2).Code);
            Assert.True(table.GetCode(9).Ignore);
            Assert.Null(table.GetCode(5));
            Assert.Equal("reset-alarms", new AlarmResetter(alarms.Resetters[0]).Event.EventName);
        }

        /// <summary>
        /// A bare content type with one DateTime property, used to show that ToDictionary lists the
        /// property under its name.
        /// </summary>
        private class TimedContent : EventLogItem.ContentBase
        {
            public DateTime Time { get; set; }
        }

        [Fact]
        public void EventLogItemTypesRoundTripTheirContent()
        {
            var types = container.Value.Resolve<IEnumerable<IEventLogItemType>>().ToDictionary(t => t.Id);
            var configuration = types[ConfigurationEventLogItemType.TypeId];
            var content = new ConfigurationEventLogItemType.Content
            {
                Elements = new[] { new ConfigurationEventLogItemType.Content.Element { Name = "MaxSpeed", OldValue = 50.0, NewValue = 55.5 } }
            };

            // Content goes to a contract, to JSON text and back, so the round trip covers real
            // serialization. The old and new values are then shown as "50 -> 55.5".
            var loaded = (ConfigurationEventLogItemType.Content)configuration.ContentFromContract(JObject.Parse(configuration.ContentToContract(content).ToString()));

            Assert.Equal("MaxSpeed", loaded.Elements.Single().Name);
            Assert.Equal(55.5, loaded.Elements.Single().NewValue);
            Assert.Equal("50 -> 55.5", loaded.ToDictionary()["MaxSpeed"].Single());
            // A null contract yields null content rather than an exception.
            Assert.Null(configuration.ContentFromContract(null));
            var time = new DateTime(2024, 5, 1, 12, 30, 0);
            Assert.Equal(time, new TimedContent { Time = time }.ToDictionary()["Time"].Single());

            var systemError = types[SystemErrorEventLogItemType.TypeId];
            // The exception's message and the metadata values survive the contract round trip.
            var error = (SystemErrorEventLogItemType.Content)systemError.ContentFromContract(systemError.ContentToContract(new SystemErrorEventLogItemType.Content
            {
                Exception = new InvalidOperationException("Port closed"),
                Metadata = new JObject { ["port"] = "COM3" }
            }));
            Assert.Equal("Port closed", error.Exception.Message);
            Assert.Equal("COM3", (string)error.Metadata["port"]);
        }

        [Fact]
        public void RunningSessionIsNamedWithItsDurationSoFar()
        {
            // Started five minutes ago and flagged as running. Only the name and opening
            // parenthesis are checked, because the duration that follows depends on when the test
            // runs.
            var session = new DeviceSessionInfo("s", "Service visit", null, DateTime.UtcNow.AddMinutes(-5), null, true);
            Assert.StartsWith("Service visit (", session.DisplayName);
        }

        // Stands in for the device: keeps the handlers subscribed to its events.
        private class DeviceEvents : RealProxy
        {
            /// <summary>
            /// Combined handlers per event name, built up from the accessor calls the proxy
            /// receives.
            /// </summary>
            private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

            public DeviceEvents()
                : base(typeof(IDevice))
            {
            }

            public Delegate this[string eventName] => this.handlers.TryGetValue(eventName, out var handler) ? handler : null;

            /// <summary>
            /// Every call on the transparent IDevice proxy arrives here. Event accessors are named
            /// add_X and remove_X, so cutting 4 or 7 characters leaves the event name.
            /// Delegate.Remove gives null once the last handler is gone, which lets a test see that
            /// nothing is subscribed.
            /// </summary>
            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                if (call.MethodName.StartsWith("add_"))
                    this.handlers[call.MethodName.Substring(4)] = Delegate.Combine(this[call.MethodName.Substring(4)], (Delegate)call.Args[0]);
                else if (call.MethodName.StartsWith("remove_"))
                    this.handlers[call.MethodName.Substring(7)] = Delegate.Remove(this[call.MethodName.Substring(7)], (Delegate)call.Args[0]);
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        private class AlertProvider : IAlertProvider
        {
            /// <summary>
            /// Starts empty; Change replaces the set and raises AvailableAlertsChanged so that
            /// listeners re-check IsAlertAvailable.
            /// </summary>
            public Alert[] Available { get; set; } = new Alert[0];

            public event EventHandler AvailableAlertsChanged;

            public bool IsAlertAvailable(Alert alert) => this.Available.Contains(alert);

            public void Change(params Alert[] available)
            {
                this.Available = available;
                this.AvailableAlertsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Export]
        public class HostViewModel : ViewModelBase, ILoadingIndicatorHost
        {
            public bool ShowLoadingIndicator { get; set; }

            public bool ShowCancel { get; set; }

            /// <summary>
            /// Asks the framework's view model factory for TViewModel over the given model, the way
            /// ActivityUsage objects and alert providers are turned into view models in these
            /// tests.
            /// </summary>
            public TViewModel Create<TViewModel>(object model) where TViewModel : class, IViewModel => this.GetViewModelFactory<TViewModel>().CreateViewModel(model);
        }

        [Export]
        public class TestActivityViewModel : ActivityViewModel<TestActivityViewModel.Parameters>
        {
            /// <summary>
            /// Records what the framework hands the activity: the parameters from setup and the
            /// number of Connected events seen while active.
            /// </summary>
            public Parameters Received { get; private set; }

            public int Connections { get; private set; }

            public void Close() => this.RequestClose();

            protected override async Task OnSetupAsync(Parameters parameters) => this.Received = parameters;

            protected override void OnConnected() => this.Connections++;

            public class Parameters
            {
                public string ElementName { get; set; }
                public TimeSpan? UpdateInterval { get; set; }
            }

            /// <summary>
            /// Exported as an activity definition under the id framework-tests. This ties the view
            /// model to its Parameters type so usages can name it.
            /// </summary>
            [Export(typeof(IActivityDefinition))]
            private class Definition : ActivityDefinitionBase<TestActivityViewModel, Parameters>
            {
                public override string Id => "framework-tests";
                public override string TitleStringId => "Test";
                public override string HelpContext => Id;
                public override string HelpContent => null;
            }
        }

        [Fact]
        public async Task ActivityViewModelIsSetUpFromItsUsage()
        {
            var activityServices = container.Value.Resolve<IActivityServices>();
            var definition = activityServices.GetActivityDefinition("framework-tests");
            Assert.Contains(definition, activityServices.GetActivityDefinitions());

            ActivityUsage Usage(string json)
            {
                var usage = container.Value.Resolve<ActivityUsage>();
                usage.Load(JObject.Parse(json).ToObject<ActivityUsageContract>(), definition);
                return usage;
            }

            var host = container.Value.Resolve<HostViewModel>();
            var deviceEvents = new DeviceEvents();
            var device = (IDevice)deviceEvents.GetTransparentProxy();

            // The caption comes back as the text after the bar, and the automation id is the
            // definition id and the token joined by a dot. The parameters object becomes a
            // Parameters instance, with "00:00:02" read as two seconds.
            var usageWithParameters = Usage("{ 'id': 'a', 'mode': 'Page', 'caption': '#u_900001|Motor speed', 'automationToken': 'speed', " +
                "'parameters': { 'elementName': 'MotorSpeed', 'updateInterval': '00:00:02' } }");
            Assert.Equal(ActivityMode.Page, usageWithParameters.Mode);
            Assert.Equal("Motor speed", usageWithParameters.Caption);
            Assert.Equal("framework-tests.speed", usageWithParameters.AutomationId);

            var viewModel = host.Create<TestActivityViewModel>(usageWithParameters);
            await viewModel.SetupAsync(device);
            Assert.Same(device, viewModel.Device);
            Assert.Equal("MotorSpeed", viewModel.Received.ElementName);
            Assert.Equal(TimeSpan.FromSeconds(2), viewModel.Received.UpdateInterval);

            // Activation subscribes to the device's Connected event, so raising the recorded
            // handler counts one connection.
            await viewModel.ActivateAsync();
            Assert.True(viewModel.IsActive);
            ((EventHandler)deviceEvents["Connected"]).Invoke(device, EventArgs.Empty);
            Assert.Equal(1, viewModel.Connections);

            var closeRequests = 0;
            viewModel.CloseRequested += (s, e) => closeRequests++;
            // Close only raises CloseRequested. Leaving, inactivating and disposing follow, and
            // after Dispose the proxy holds no Connected handler.
            viewModel.Close();
            Assert.Equal(1, closeRequests);
            Assert.True(await viewModel.TryLeaveAsync());
            await viewModel.InactivateAsync();
            Assert.False(viewModel.IsActive);
            viewModel.Dispose();
            Assert.Null(deviceEvents["Connected"]);

            // With no parameters in the usage, setup still passes a Parameters object whose
            // properties stay null.
            var viewModelWithoutParameters = host.Create<TestActivityViewModel>(Usage("{ 'id': 'b', 'mode': 'Dialog' }"));
            await viewModelWithoutParameters.SetupAsync(device);
            Assert.NotNull(viewModelWithoutParameters.Received);
            Assert.Null(viewModelWithoutParameters.Received.ElementName);
        }

        [Fact]
        public void AlertsFollowTheProvider()
        {
            // Only FirmwareUpgradeAvailable is available at first, so only its view model is
            // active. After Change, activity moves to Notification because each alert follows the
            // provider.
            var provider = new AlertProvider { Available = new[] { Alert.FirmwareUpgradeAvailable } };
            var alerts = container.Value.Resolve<HostViewModel>().Create<AlertsViewModel>(provider);
            alerts.EnabledAlerts = new[] { Alert.FirmwareUpgradeAvailable, Alert.Notification };

            Assert.Equal(new[] { true, false }, alerts.AlertViewModels.Select(a => a.IsActive));
            provider.Change(Alert.Notification);
            Assert.Equal(new[] { false, true }, alerts.AlertViewModels.Select(a => a.IsActive));
        }
    }
}
