/*
 * Exposes one device element as an editable form property, copying its display, help and
 * validation attributes onto the form property and keeping a local value in sync with the element.
 * Edits made through SetValue are written to DeviceElement.EditedValue, with a selected option
 * reduced to its integer. Changes raised by the element come back through
 * HandleEditedValueChanged, which maps them onto the option list when one exists. SetupOptions
 * builds that list with localized titles. The event subscription made in the constructor is
 * removed in OnDispose.
 */
namespace Jaltelio.DST.Activities.Configuration.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Forms;

    public class DeviceElementFormProperty : FormPropertyBase
    {
        private SelectableOption<int>[] _options;
        private object _value;

        public DeviceElementFormProperty(ConfigurationActivityViewModel context, IDeviceElement deviceElement)
            : base(context, deviceElement.ClrType, deviceElement.Name) 
        {
            this.DeviceElement = deviceElement;
            this.DeviceElement.EditedValueChanged += this.HandleEditedValueChanged;
            this.RefreshAttributes();
            _value = this.DeviceElement.EditedValue;
        }

        #region Public Properties

        public ConfigurationActivityViewModel ViewModel => (ConfigurationActivityViewModel)this.Context;
        public void RefreshAttributes()
        {
            this.Caption = this.DeviceElement.Title;
            this.Unit = this.DeviceElement.Unit;
            this.Description = this.DeviceElement.Information;
            this.Category = this.DeviceElement.Category;
            this.TrueLabel = this.DeviceElement.TrueLabel;
            this.FalseLabel = this.DeviceElement.FalseLabel;
            this.HelpContext = this.DeviceElement.Device.Product.Meta.Id;
            this.HelpContent = $"Elements/{this.DeviceElement.Name}.hlp";
            this.ValidationRegex = this.DeviceElement.ValidationRegex != null ? new Regex(this.DeviceElement.ValidationRegex) : null;
            this.ValidationErrorText = this.DeviceElement.ValidationErrorText;
            this.PlaceholderText = this.DeviceElement.PlaceholderText;
            this.FallbackValue = this.DeviceElement.FallbackValue;
            this.ShowIsRequiredText = this.DeviceElement.ShowIsRequiredText;
            // The step is one unit in the last decimal place: a DecimalCount of 3 gives 1 / 10^3 =
            // 0.001, and 0 gives 1.
            this.Increment = 1.0 / Math.Pow(10, this.DeviceElement.DecimalCount);
            this.IsReadOnly = this.DeviceElement.Access == DeviceElementAccess.ReadOnly;

            if (this.DeviceElement.ValueType == DeviceElementValueType.Real)
            {
                this.MinValue = this.DeviceElement.MinValue;
                this.MaxValue = this.DeviceElement.MaxValue;
                // Displayed decimals are capped at two, so a DecimalCount of 4 yields "F2" and a
                // DecimalCount of 1 yields "F1".
                this.Formatting = $"F{Math.Min(2, this.DeviceElement.DecimalCount)}";
            }
            else if (this.DeviceElement.ValueType == DeviceElementValueType.Integer)
            {
                // Integer elements get bounds but no Formatting, and other value types get neither
                // here.
                this.MinValue = (int?)this.DeviceElement.MinValue;
                this.MaxValue = (int?)this.DeviceElement.MaxValue;
            }
        }

        public IDeviceElement DeviceElement { get; }

        #endregion

        #region FormPropertyBase Members

        protected override void OnDispose()
        {
            // Detaches the handler attached in the constructor, so the element no longer calls
            // back into this property.
            this.DeviceElement.EditedValueChanged -= this.HandleEditedValueChanged;
            base.OnDispose();
        }

        protected override object GetValue()
        {
            return _value;
        }

        protected override void SetValue(object value)
        {
            // An empty string typed into a field whose element has a fallback is swapped for that
            // fallback before storing, so clearing the field writes the fallback.
            if (value is string && string.IsNullOrEmpty((string)value) && this.DeviceElement.FallbackValue != null)
            {
                value = this.DeviceElement.FallbackValue;
            }

            _value = value;
            // The local value keeps the SelectableOption for the UI, while the element receives
            // only its integer.
            this.DeviceElement.EditedValue = _value is SelectableOption<int> option ? option.Value : value;
        }

        public override IEnumerable<object> Options => _options;

        protected override void SetupOptions()
        {
            base.SetupOptions();

            // A null or empty option list leaves _options null, and HandleEditedValueChanged
            // relies on that to pass raw values through.
            if (this.DeviceElement.Options?.Any() != true)
            {
                return;
            }

            this.HasOptions = true;

            _options = this.DeviceElement.Options.Select(o =>
            {
                if (o.Value.HasValue)
                {
                    return new SelectableOption<int>(this.ViewModel.Strings.Get(o.Title), o.Value.Value);
                }

                throw new NullReferenceException();
            }).ToArray();

            // Preselects the option whose Value equals the element's current edited value; if none
            // matches, FirstOrDefault gives no selection.
            _value = _options.FirstOrDefault(o => o.Value.Equals(this.DeviceElement.EditedValue));
        }
        #endregion

        private void HandleEditedValueChanged(object sender, DeviceElementValueChangedEventArgs e)
        {
            // With options, a NewValue of 2 maps to the option whose Value is 2, so the selection
            // follows outside changes; OnChanged still receives the raw old and new values.
            _value = _options != null ? _options.FirstOrDefault(o => o.Value.Equals(e.NewValue)) : e.NewValue;
            this.OnChanged(e.OldValue, e.NewValue);
        }
    }
}
