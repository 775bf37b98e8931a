/*
 * Simulates one device of a product by holding one SimulatorDeviceElement per device element of
 * that product. It serves reads and writes of their values with configurable delays and can inject
 * IO or firmware errors. Create (for a new simulator) or Load (from a stored contract) must run
 * first: both build the element map and then start two scheduled loops, a 100 ms behavior update
 * and a 1 s auto-save. Settings setters, firmware writes and value changes of elements without a
 * behavior set IsSaveRequired. The auto-save loop checks that flag, clears it and writes
 * ToContract() to the simulator's JSON file through the versioning services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Framework.Services;
using Autofac;

using Jaltelio.DST.Services.Simulation.ViewModels;
using Jaltelio.DST.Presentation.ViewServices;
using System.Windows;
using Jaltelio.DST.Scheduling;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Versioning;
using System.IO;

namespace Jaltelio.DST.Services.Simulation
{
    [Export(ComponentLifeStyle.Transient)]
    public class Simulator : DisposableBase, ISimulator, ILoggable
    {
        ///////////////////////////////////////////////////////////////////////////
        #region Private Declarations...
        ///////////////////////////////////////////////////////////////////////////

        private Dictionary<string, SimulatorDeviceElement> _deviceElementsByName = new Dictionary<string, SimulatorDeviceElement>();
        /// <summary>
        /// Holds only the elements that have a simulation behavior. SetupElements fills it and
        /// every behavior tick walks it, so SetupElements must run before SetupScheduling.
        /// </summary>
        private SimulatorDeviceElement[]? _elementsWithBehaviors;
        /// <summary>
        /// UpdateElementBehaviors passes the seconds elapsed since this instance was constructed,
        /// so waves restart their phase whenever a simulator is created or loaded.
        /// </summary>
        private readonly DateTime _startTime = DateTime.UtcNow;

        [Import]
        private readonly IWindowServices _windowServices = null;

        [Import]
        private readonly IFirmwareServices _firmwareServices = null;

        [Import]
        private readonly ISchedulingServices _schedulingServices = null;

        [Import]
        private readonly ILifetimeScope _scope = null;

        [Import]
        private readonly IContentServices _contentServices = null;

        [Import]
        private readonly IVersioningServices _versioningServices = null;

        #endregion // Private Declarations
        ///////////////////////////////////////////////////////////////////////////
        #region Data Model Properties...
        ///////////////////////////////////////////////////////////////////////////

        public string? SerialNumber { get; private set; }

        public string? Name { get; private set; }

        public IProduct Product { get; private set; }

        public string? FirmwareId { get; private set; }

        /// <summary>
        /// Set by element value changes, firmware writes and the settings setters; OnSaveIfRequired
        /// reads and resets it once a second.
        /// </summary>
        public bool IsSaveRequired { get; set; } = false;

        /// <summary>
        /// Returns an array snapshot, so enumerating it is not affected by later changes to the
        /// map.
        /// </summary>
        public IEnumerable<SimulatorDeviceElement> DeviceElements => _deviceElementsByName.Values.ToArray();

        /// <summary>
        /// Lives in the same "Simulators" content directory that SimulationServices reads contracts
        /// from, and is named after the serial number.
        /// </summary>
        internal FileInfo File => _contentServices.GetContentDirectory("Simulators").GetFile($"{SerialNumber}.json");

        #endregion // Data Model Properties
        ///////////////////////////////////////////////////////////////////////////
        #region Other Properties...
        ///////////////////////////////////////////////////////////////////////////

        private bool _isFirmwareUpgradeErrorSimulationEnabled = false;
        /// <summary>
        /// Each of these settings setters marks the simulator dirty so the auto-save loop persists
        /// the change. Load writes the backing fields directly so that loading doesn't flag a save.
        /// </summary>
        public bool IsFirmwareUpgradeErrorSimulationEnabled
        {
            get => _isFirmwareUpgradeErrorSimulationEnabled;
            set
            {
                _isFirmwareUpgradeErrorSimulationEnabled = value;
                IsSaveRequired = true;
            }
        }

        private bool _isIOErrorOnReadSimulationEnabled = false;
        public bool IsIOErrorOnReadSimulationEnabled
        {
            get => _isIOErrorOnReadSimulationEnabled;
            set
            {
                _isIOErrorOnReadSimulationEnabled = value;
                IsSaveRequired = true;
            }
        }

        private bool _isIOErrorOnWriteSimulationEnabled = false;
        public bool IsIOErrorOnWriteSimulationEnabled
        {
            get => _isIOErrorOnWriteSimulationEnabled;
            set
            {
                _isIOErrorOnWriteSimulationEnabled = value;
                IsSaveRequired = true;
            }
        }

        private TimeSpan _readValueDelay = TimeSpan.Zero;
        public TimeSpan ReadValueDelay
        {
            get => _readValueDelay;
            set
            {
                _readValueDelay = value;
                IsSaveRequired = true;
            }
        }

        private TimeSpan _writeValueDelay = TimeSpan.Zero;
        public TimeSpan WriteValueDelay
        {
            get => _writeValueDelay;
            set
            {
                _writeValueDelay = value;
                IsSaveRequired = true;
            }
        }

        #endregion // Other Properties
        ///////////////////////////////////////////////////////////////////////////
        #region Events...
        ///////////////////////////////////////////////////////////////////////////

        public event EventHandler? DisconnectRequested;
        public event EventHandler<SimulatorValuesChangedEventArgs>? ValuesChanged;
        public event EventHandler? FirmwareChanged;

        #endregion // Events
        ///////////////////////////////////////////////////////////////////////////
        #region Model Serialization Methods...
        ///////////////////////////////////////////////////////////////////////////

        public SimulatorContract ToContract() => new SimulatorContract()
        {
            SerialNumber = SerialNumber,
            Name = Name,
            ProductId = Product.Id,
            FirmwareId = FirmwareId,
            Values = DeviceElements.Select(e => new SimulatorDeviceElementValueContract()
            {
                Name = e.Name,
                Value = e.CurrentValue
            })
            .ToArray(),
            Settings = new SimulatorSettingsContract()
            {
                IsFirmwareUpgradeErrorSimulationEnabled = IsFirmwareUpgradeErrorSimulationEnabled,
                IsIOErrorOnReadSimulationEnabled = IsIOErrorOnReadSimulationEnabled,
                IsIOErrorOnWriteSimulationEnabled = IsIOErrorOnWriteSimulationEnabled,
                ReadValueDelay = _readValueDelay,
                WriteValueDelay = _writeValueDelay
            }
        };

        #endregion // Model Serialization Methods
        ///////////////////////////////////////////////////////////////////////////
        #region ISimulator Members...
        ///////////////////////////////////////////////////////////////////////////

        public SimulatorDeviceElement? GetDeviceElement(string name)
        {
            // Returns null for unknown names; SimulatorDeviceElement uses this to reach its
            // sibling elements.
            return _deviceElementsByName.GetValueOrDefault(name);
        }

        /// <summary>
        /// Writes each value in order and records success per name, then raises ValuesChanged once,
        /// listing only the names that succeeded. For example, writing A and an unknown X gives {A:
        /// true, X: false} and an event that lists just A. The event is raised even when no write
        /// succeeded. A name given twice is written twice, then results.Add throws and
        /// ValuesChanged is not raised.
        /// </summary>
        public async Task<Dictionary<string, bool>> WriteValuesAsync(DeviceElementValue[] values)
        {
            var results = new Dictionary<string, bool>();
            var changedDeviceElementNames = new List<string>();
            foreach (var value in values)
            {
                var result = await WriteSingleValueAsync(value);
                results.Add(value.Name, result);

                if (result == true)
                {
                    changedDeviceElementNames.Add(value.Name);
                }
            }

            RaiseValuesChanged(changedDeviceElementNames);

            return results;
        }

        private async Task<bool> WriteSingleValueAsync(DeviceElementValue value)
        {
            // The injected error fires before any lookup or delay, so with it enabled the first
            // value of WriteValuesAsync throws and nothing is written or announced.
            if (IsIOErrorOnWriteSimulationEnabled)
            {
                throw new System.IO.IOException("The simulator is configured to cause IO Error on writes.");
            }

            if (!_deviceElementsByName.TryGetValue(value.Name, out var deviceElement))
            {
                this.LogError($"Simulator is missing device element: \"{value.Name}\".");
                return false;
            }

            var oldValue = deviceElement.CurrentValue;

            // The delay is awaited for every known element, so writing n values takes at least n
            // times WriteValueDelay.
            await Task.Delay(WriteValueDelay);

            this.LogInfo($"Simulator is updating value: [{deviceElement.Name}] = \"{value.Value}\" (old value: {oldValue}).");
            var newValue = deviceElement.ApplyModifiers(value.Value, false);

            // With an asynchronous delay the method still returns true at once, so the name is
            // reported in ValuesChanged before CurrentValue actually changes. The value to apply
            // is computed now, from the incoming value.
            if (deviceElement.Definition.Simulation?.WriteValueAsyncDelay != null)
            {
                // Note: If a WriteValueAsyncDelay is defined for this device element, then apply the new
                //       value only after the defined delay has expired. Intentionally not adding the delay
                //       via Task.Delay on the UI thread, to allow more realistic, non-blocking simulation.

                Task.Run(async () =>
                {
                    await Task.Delay(deviceElement.Definition.Simulation.WriteValueAsyncDelay.Value);
                    deviceElement.CurrentValue = newValue;
                });
            }
            else
            {
                deviceElement.CurrentValue = newValue;
            }

            return true;
        }

        public async Task<DeviceElementValue[]> ReadValuesAsync(IEnumerable<string> deviceElementNames)
        {
            // As with writes, the injected read error is thrown before any element is looked up.
            if (IsIOErrorOnReadSimulationEnabled)
            {
                throw new System.IO.IOException("The simulator is configured to cause IO Error on reads.");
            }

            var values = new List<DeviceElementValue>();

            // Unknown names are logged and left out and add no delay, so the result can be shorter
            // than the request. For example, three names with one unknown and a 200 ms
            // ReadValueDelay give two values after about 400 ms.
            foreach (var name in deviceElementNames)
            {
                if (!_deviceElementsByName.TryGetValue(name, out var deviceElement))
                {
                    this.LogError($"Unable to find a value for a device element named: \"{name}\".");
                    continue;
                }

                var value = deviceElement.ApplyModifiers(deviceElement.CurrentValue, true);
                values.Add(new DeviceElementValue(name, value));

                await Task.Delay(ReadValueDelay);
            }

            return values.ToArray();
        }

        public async Task<object> OpenVirtualHMIWindowAsync()
        {
            // The view model is resolved from the injected lifetime scope with a callback that
            // calls Setup with this simulator before the model goes to the window services.
            var vm = _scope.Resolve<SimulatorVirtualHMIViewModel>(vm =>
            {
                vm.Setup(this);
            });
            // The returned window is kept for CloseVirtualHMIWindowAsync. Only one window is
            // tracked, so opening again replaces the reference.
            _virtualHmiWindow = _windowServices.OpenChildWindow(vm);
            return _virtualHmiWindow;
        }

        private object? _virtualHmiWindow = null;
        /// <summary>
        /// Closes the window only if the stored object is a WPF Window; if it isn't one, or if no
        /// window was opened, nothing happens.
        /// </summary>
        public async Task CloseVirtualHMIWindowAsync()
        {
            (_virtualHmiWindow as Window)?.Close();
        }

        /// <summary>
        /// Every element, including behavior-driven ones, goes back to its default through
        /// ResetToDefaultValue.
        /// </summary>
        public async Task ResetAsync()
        {
            foreach (var deviceElement in DeviceElements)
            {
                deviceElement.ResetToDefaultValue();
            }
        }

        public void RequestDisconnect()
        {
            DisconnectRequested.Raise(this);
        }

        /// <summary>
        /// Installing firmware is simulated by recording the package id alone, which is announced
        /// through FirmwareChanged and persisted by the next auto-save. With the upgrade error
        /// enabled, the id stays unchanged.
        /// </summary>
        public async Task WriteFirmwareAsync(IFirmwarePackage firmwarePackage)
        {
            if (IsFirmwareUpgradeErrorSimulationEnabled)
            {
                throw new FirmwareInstallationException("The simulator is simulating that the installation has failed.");
            }

            FirmwareId = firmwarePackage.Id;
            IsSaveRequired = true;
            FirmwareChanged.Raise(this);
        }

        /// <summary>
        /// Looks up the recorded id among the packages currently available, so a package the
        /// firmware services no longer offer reads back as null.
        /// </summary>
        public async Task<IFirmwarePackage?> ReadFirmwareAsync()
        {
            if (FirmwareId == null) return null;

            return _firmwareServices.GetFirmwarePackages().FirstOrDefault(p => p.Id == FirmwareId);
        }

        #endregion // ISimulator Members
        ///////////////////////////////////////////////////////////////////////////
        #region Internal Methods...
        ///////////////////////////////////////////////////////////////////////////

        internal void Create(string id, string name, IProduct product)
        {
            // Used for brand-new simulators: because isCreation is true, elements start from their
            // simulation or definition defaults.
            SerialNumber = id;
            Name = name;
            Product = product;

            SetupElements(isCreation: true);
            SetupScheduling();
        }

        /// <summary>
        /// Used for stored simulators: elements are built without defaults, filled by
        /// SetupElements, then overwritten by the stored values.
        /// </summary>
        internal void Load(SimulatorContract contract, IProduct product)
        {
            SerialNumber = contract.SerialNumber;
            Name = contract.Name;
            Product = product;
            FirmwareId = contract.FirmwareId;

            SetupElements(isCreation: false);
            SetupScheduling();

            // Stored values are applied after SetupElements has rebuilt the map. Names the product
            // no longer has are ignored, and elements without a stored value keep what
            // SetupElements gave them.
            foreach (var value in contract.Values.OrEmpty())
            {
                if (_deviceElementsByName.TryGetValue(value.Name, out var element))
                {
                    element.CurrentValue = value.Value;
                }
            }

            // A missing Settings block leaves every error switch off and both delays at zero.
            _isFirmwareUpgradeErrorSimulationEnabled = contract.Settings?.IsFirmwareUpgradeErrorSimulationEnabled ?? false;
            _isIOErrorOnReadSimulationEnabled = contract.Settings?.IsIOErrorOnReadSimulationEnabled ?? false;
            _isIOErrorOnWriteSimulationEnabled = contract.Settings?.IsIOErrorOnWriteSimulationEnabled ?? false;
            _readValueDelay = contract.Settings?.ReadValueDelay ?? TimeSpan.Zero;
            _writeValueDelay = contract.Settings?.WriteValueDelay ?? TimeSpan.Zero;
            // Assigning stored values through CurrentValue marks the simulator dirty, so the flag
            // is cleared last to keep a freshly loaded simulator from being written back at once.
            IsSaveRequired = false;
        }

        #endregion // Internal Methods
        ///////////////////////////////////////////////////////////////////////////
        #region Private Methods...
        ///////////////////////////////////////////////////////////////////////////

        private void SetupElements(bool isCreation)
        {
            // The map is rebuilt from the product's definitions; ToDictionary throws if two
            // definitions share a name.
            _deviceElementsByName = Product.DeviceElements
                .Select(e => new SimulatorDeviceElement(this, e, isCreation)).ToDictionary(e => e.Name!);
            _elementsWithBehaviors = _deviceElementsByName.Values.Where(e => e.HasBehavior).ToArray();

            // Elements that already got a value in their constructor are left alone; only the rest
            // go through the two passes.
            var elementsWithoutValues = _deviceElementsByName.Values.Where(e => e.CurrentValue == null).ToSet();

            // Pass 1: Initialize the current values of any device element that has a min value, or
            //         keep trying to initialize in a loop until there are no more elements changing,
            //         because there might be min value dependencies.
            int oldCount;
            // The loop ends after a pass that removes nothing. The CurrentValue setter replaces
            // null with the CLR type's default on non-composed elements, so those of value types
            // leave the set in the first pass. For example, three open elements with one removed
            // per pass take three passes, plus a fourth that changes nothing.
            do
            {
                oldCount = elementsWithoutValues.Count;

                foreach (var deviceElement in elementsWithoutValues.ToArray())
                {
                    deviceElement.CurrentValue = deviceElement.MinValue;
                    if (deviceElement.CurrentValue != null)
                    {
                        elementsWithoutValues.Remove(deviceElement);
                    }
                }
            }
            while (oldCount != elementsWithoutValues.Count);

            // Pass 2: Initialize the current values of any device element that hasn't been initialized yet
            //         to its default value.
            foreach (var deviceElement in elementsWithoutValues)
            {
                // Anything still unset falls back to the default of its CLR type.
                deviceElement.CurrentValue = deviceElement.ClrType.GetDefaultValue();
            }
        }

        /// <summary>
        /// Both loops receive a lambda that reads IsDisposed, which ties them to this simulator's
        /// lifetime.
        /// </summary>
        private void SetupScheduling()
        {
            // Start the update loop to run at regular intervals to simulate behaviors for device elements.
            _schedulingServices.Schedule(TimeSpan.FromMilliseconds(100), SchedulationMode.HighPriority,
                UpdateElementBehaviors, () => IsDisposed);

            // Start the auto-save loop to run at regular intervals to save any state changes as needed.
            _schedulingServices.Schedule(TimeSpan.FromSeconds(1), SchedulationMode.HighPriority,
                OnSaveIfRequired, () => IsDisposed);
        }

        /// <summary>
        /// The flag is cleared before the contract is built, so a change made after that point sets
        /// it again and is saved on the next tick.
        /// </summary>
        private void OnSaveIfRequired()
        {
            // Save not required
            if (!IsSaveRequired) return;

            IsSaveRequired = false;
            _versioningServices.SaveContract(ToContract(), File);
        }

        private void UpdateElementBehaviors()
        {
            // Elapsed time is in fractional seconds, for example 2.5 after 2500 ms. Every element
            // gets the same value in one tick, so their waves stay in step.
            var time = (DateTime.UtcNow - _startTime).TotalSeconds;
            foreach (var deviceElement in _elementsWithBehaviors!)
            {
                deviceElement.UpdateBehavior(time);
            }
        }

        private void RaiseValuesChanged(List<string> deviceElementNames)
        {
            ValuesChanged.Raise(this, new SimulatorValuesChangedEventArgs(deviceElementNames));
        }

        #endregion // Private Methods
    }
}
