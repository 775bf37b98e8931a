/*
 * Drives the simulator's virtual HMI window: it exposes simulation settings (error injection and
 * read/write delays) as form properties, appends one form property per device element, and filters
 * the element properties by a semicolon-separated pattern list saved in user app data. Setup must
 * be called first to attach the simulator; model events then renotify the form property view
 * models, and the commands reset or disconnect the simulator or log the visible element values as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Jaltelio.DST.AppData;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;

using Jaltelio.DST.Json;
using Jaltelio.DST.Presentation.ViewModels.Forms;
using Jaltelio.DST.Presentation.ViewModels.ChildWindow;
using Jaltelio.DST.Forms;

namespace Jaltelio.DST.Services.Simulation.ViewModels
{
    [Export(ComponentLifeStyle.Transient)]
    public class SimulatorVirtualHMIViewModel : ChildWindowViewModelBase<Simulator>
    {
        [Import(true)]
        private readonly IAppDataServices _appDataServices;

        /// <summary>
        /// Raw filter text as typed; an empty value shows every property.
        /// </summary>
        private string _filter;
        private SimulatorDeviceElementFormProperty[] _deviceElementFormProperties;


        public SimulatorVirtualHMIViewModel()
        {
            // Reset awaits the simulator's ResetAsync, while disconnect only requests a disconnect
            // from the model.
            this.ResetCommand = this.Commands.CreateAsyncCommand("reset", this.OnResetAsync);
            this.DisconnectCommand = this.Commands.CreateAsyncCommand("disconnect", this.OnDisconnectAsync);
            this.PrintCommand = this.Commands.CreateCommand("print", this.OnPrint);
        }


        public override string Title => $"{this.Strings.Get("SimulatorVirtualHMI")} - {this.Model.Name}";

        public string Firmware => this.Model.FirmwareId;

        public string Filter
        {
            get => this._filter;
            set => this.SetPropertyBackingField(ref this._filter, value, this.OnFilterChanged);
        }

        public ICommand ResetCommand { get; }

        public ICommand DisconnectCommand { get; }

        public ICommand PrintCommand { get; }

        /// <summary>
        /// Both lists select view models by category string: device element properties set
        /// "device-elements", and the attributed settings below use "settings".
        /// </summary>
        public IEnumerable<IFormPropertyViewModel> DeviceElementFormPropertyViewModels => this.GetFormPropertyViewModels("device-elements");

        public IEnumerable<IFormPropertyViewModel> SettingsFormPropertyCategoryViewModels => this.GetFormPropertyViewModels("settings");

        [FormProperty("Simulate Firmware Upgrade Error", "settings")]
        public bool IsFirmwareUpgradeErrorSimulationEnabled
        {
            get => this.Model.IsFirmwareUpgradeErrorSimulationEnabled;
            set
            {
                this.Model.IsFirmwareUpgradeErrorSimulationEnabled = value;
                this.NotifyPropertyChanged();
            }
        }

        [FormProperty("Simulate IO Error on Read", "settings")]
        public bool IsIOErrorOnReadSimulationEnabled
        {
            get => this.Model.IsIOErrorOnReadSimulationEnabled;
            set
            {
                this.Model.IsIOErrorOnReadSimulationEnabled = value;
                this.NotifyPropertyChanged();
            }
        }

        [FormProperty("Simulate IO Error on Write", "settings")]
        public bool IsIOErrorOnWriteSimulationEnabled
        {
            get => this.Model.IsIOErrorOnWriteSimulationEnabled;
            set
            {
                this.Model.IsIOErrorOnWriteSimulationEnabled = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The form edits seconds while the model stores a TimeSpan, so 1.5 becomes a 1.5 second
        /// delay.
        /// </summary>
        [FormProperty("Read Delay", "settings")]
        public double ReadValueDelay
        {
            get => this.Model.ReadValueDelay.TotalSeconds;
            set
            {
                this.Model.ReadValueDelay = TimeSpan.FromSeconds(value);
                this.NotifyPropertyChanged();
            }
        }

        [FormProperty("Write Delay", "settings")]
        public double WriteValueDelay
        {
            get => this.Model.WriteValueDelay.TotalSeconds;
            set
            {
                this.Model.WriteValueDelay = TimeSpan.FromSeconds(value);
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning Filter runs OnFilterChanged, which refreshes the view and writes the text back
        /// to user app data; with no saved value the filter starts empty.
        /// </summary>
        public void Setup(Simulator simulator)
        {
            this.Model = simulator;
            this.Filter = this._appDataServices.User.GetValue("simulator-filter", "");
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // Value changes renotify every form property view model; firmware changes only raise
            // Firmware.
            this.Model.ValuesChanged += this.HandleSimulatorValuesChanged;
            this.Model.FirmwareChanged += this.HandleFirmwareChanged;
        }

        /// <summary>
        /// Handlers are removed before the base unsubscribes, reversing the subscribe order.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            this.Model.ValuesChanged -= this.HandleSimulatorValuesChanged;
            this.Model.FirmwareChanged -= this.HandleFirmwareChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// New device element form properties are built on every call, each subscribed to Changed,
        /// and kept in _deviceElementFormProperties so HandleDeviceElementChanged can refresh them;
        /// they follow the base properties in the returned array.
        /// </summary>
        protected override async Task<IFormProperty[]> GetFormPropertiesAsync()
        {
            var formProperties = await base.GetFormPropertiesAsync();

            this._deviceElementFormProperties =

                this.Model
                    .DeviceElements
                    .Select(e =>
                    {
                        var formProperty = new SimulatorDeviceElementFormProperty(this, e);
                        formProperty.Changed += this.HandleDeviceElementChanged;
                        return formProperty;
                    })
                    .ToArray();

            return
                formProperties
                    .Concat(this._deviceElementFormProperties)
                    .ToArray();
        }

        protected override bool FormPropertyFilter(IFormProperty formProperty)
        {
            if (this._filter.IsNullOrEmpty())
            {
                return true;
            }

            // Only device element properties are filtered; settings and other properties always
            // pass.
            if (!(formProperty is SimulatorDeviceElementFormProperty simulatorDeviceElementFormProperty))
            {
                return true;
            }

            // Empty or whitespace entries are dropped, so "temp; ;Pres" gives two patterns,
            // matched as "temp" and "pres".
            foreach (var filter in
                this._filter
                    .Split(';')
                    .Select(f => f.Trim())
                    .Where(f => f.Length > 0)
                    .ToArray())
            {
                Regex regex;
                try
                {
                    // A pattern that is not a valid regular expression, such as "a(", throws
                    // ArgumentException and is retried as an escaped literal.
                    regex = new Regex(filter.ToLower());
                }
                catch (ArgumentException)
                {
                    regex = new Regex(Regex.Escape(filter.ToLower()));
                }

                // Pattern and texts are both lowercased; a match on either the caption or the
                // element name keeps the property, and no match on any pattern hides it.
                if (regex.IsMatch(formProperty.Caption?.ToLower() ?? "") || 
                    regex.IsMatch(simulatorDeviceElementFormProperty.DeviceElement.Name.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleSimulatorValuesChanged(object sender, SimulatorValuesChangedEventArgs e)
        {
            foreach (var formPropertyViewModel in this.AllFormPropertyViewModels)
            {
                formPropertyViewModel.NotifyChanged();
            }
        }

        private void HandleFirmwareChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.Firmware));
        }

        private void HandleDeviceElementChanged(object sender, EventArgs e)
        {
            // Work is marshalled to the UI thread; every element property re-reads its attributes,
            // not only the sender's, before all view models are renotified.
            this.InvokeOnUIThreadAsync(() =>
            {
                foreach (var deviceElementFormProperty in this._deviceElementFormProperties)
                {
                    deviceElementFormProperty.RefreshAttributes();
                }

                foreach (var formPropertyViewModel in this.AllFormPropertyViewModels)
                {
                    formPropertyViewModel.NotifyChanged();
                }
            });
        }

        private async Task OnResetAsync()
        {
            await this.Model.ResetAsync();
        }

        private async Task OnDisconnectAsync()
        {
            this.Model.RequestDisconnect();
        }

        /// <summary>
        /// Writes one debug log entry per device element view model that passes the filter, holding
        /// name, value, range and scaling as JSON.
        /// </summary>
        private void OnPrint()
        {
            foreach (var formPropertyViewModel in this.DeviceElementFormPropertyViewModels)
            {
                if (!this.FormPropertyFilter(formPropertyViewModel))
                {
                    continue;
                }

                var deviceElementFormProperty = (SimulatorDeviceElementFormProperty)formPropertyViewModel.Model;

                var json = JsonHelper.ToJson(new 
                {
                    Name = deviceElementFormProperty.Name,
                    Value = deviceElementFormProperty.Value,
                    MinValue = deviceElementFormProperty.DeviceElement.MinValue,
                    MaxValue = deviceElementFormProperty.DeviceElement.MaxValue,
                    Increment = deviceElementFormProperty.DeviceElement.Scaling
                }, true);

                this.LogDebug(json);
            }
        }

        /// <summary>
        /// Refreshes the view, then stores the filter under "simulator-filter" so that Setup
        /// restores it next time.
        /// </summary>
        private void OnFilterChanged()
        {
            this.Refresh();
            this._appDataServices.User.SetValue("simulator-filter", this._filter);
        }
    }
}
