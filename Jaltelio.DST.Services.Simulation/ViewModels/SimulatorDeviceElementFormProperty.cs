/*
 * Adapts one simulator device element into an editable form property, copying its caption, unit,
 * range, labels, help path and formatting, and reading or writing its current value directly. It
 * listens to the element's value change event to renotify all its properties, and drops that
 * subscription on dispose. The HMI view model calls RefreshAttributes again whenever an element
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jaltelio.DST.Framework;
using Jaltelio.DST.Forms;


namespace Jaltelio.DST.Services.Simulation.ViewModels
{
    public class SimulatorDeviceElementFormProperty : FormPropertyBase
    {

        /// <summary>
        /// Attributes are copied before the category is set; the value-change subscription made
        /// here is the one removed in OnDispose.
        /// </summary>
        public SimulatorDeviceElementFormProperty(SimulatorVirtualHMIViewModel owner, SimulatorDeviceElement deviceElement) : base(owner, deviceElement.ClrType, deviceElement.Name)
        {
            this.DeviceElement = deviceElement;

            this.RefreshAttributes();

            this.Category = "device-elements";

            this.DeviceElement.CurrentValueChanged += this.HandleDeviceElementCurrentValueChanged;
        }


        public void RefreshAttributes()
        {
            this.Caption = this.DeviceElement.Title;
            this.Unit = this.DeviceElement.Unit;
            this.Description = this.DeviceElement.Information;
            this.TrueLabel = this.DeviceElement.TrueLabel;
            this.FalseLabel = this.DeviceElement.FalseLabel;
            this.HelpContent = $"Elements/{this.DeviceElement.Name}.hlp";
            this.Increment = this.DeviceElement.Scaling;

            if (this.DeviceElement.ValueType == DeviceElementValueType.Real)
            {
                this.MinValue = this.DeviceElement.MinValue;
                this.MaxValue = this.DeviceElement.MaxValue;

                // Decimal places follow the scaling step but are capped at two: if DecimalCount
                // returns 3, Math.Min yields 2 and the format is "F2"; a count of 1 gives "F1".
                this.Formatting = $"F{Math.Min(2, this.DeviceElement.Scaling.DecimalCount()).ToString()}";
            }
            else if (this.DeviceElement.ValueType == DeviceElementValueType.Integer)
            {
                // Integer elements get their bounds cast to int?; for other value types MinValue
                // and MaxValue are left as they were.
                this.MinValue = (int?)this.DeviceElement.MinValue;
                this.MaxValue = (int?)this.DeviceElement.MaxValue;
            }
        }


        public SimulatorDeviceElement DeviceElement { get; }

        public override IEnumerable<object> Options => this.options;

        /// <summary>
        /// A null current value is shown as the default of the element's CLR type instead.
        /// </summary>
        protected override object GetValue() => this.DeviceElement.CurrentValue ?? this.DeviceElement.ClrType.GetDefaultValue();

        protected override void SetValue(object value) => this.DeviceElement.CurrentValue = value;

        protected override void OnDispose()
        {
            base.OnDispose();

            this.DeviceElement.CurrentValueChanged -= this.HandleDeviceElementCurrentValueChanged;
        }

        protected override void SetupOptions()
        {
            base.SetupOptions();

            // A null or empty option list leaves HasOptions untouched and options null; otherwise
            // each element option becomes a selectable title/value pair.
            if (this.DeviceElement.Options?.Any() == true)
            {
                this.HasOptions = true;

                this.options =
                    this.DeviceElement
                        .Options
                        .Select(o => new SelectableOption<int?>(o.Title, o.Value))
                        .ToArray();
            }
        }


        private void HandleDeviceElementCurrentValueChanged(object sender, EventArgs e)
        {
            this.NotifyAllPropertiesChanged();
        }


        private SelectableOption<int?>[] options;
    }
}
