/*
 * Binds a form field to an external value through getter and setter delegates and fills its
 * display settings from a descriptor. The constructor copies the descriptor's plain settings at
 * once but only stores the descriptor itself. The validator, options provider and enabler types it
 * names are created later, when the base Initialize calls the Setup overrides, and each is given
 * the same Context. OnDispose disposes those instances. The generic subclass adds a typed Value
 * whose setter logs failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.Automation;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Forms
{
    /// <summary>
    /// Options is null, not empty, until SetupOptions has created a provider, because the override
    /// reads it through a null-conditional call.
    /// </summary>
    public class FormProperty :
        FormPropertyBase
    {
        //  Properties
        //
        public override IEnumerable<object> Options =>
            optionsProvider?.GetOptions();


        //  Implementation
        //
        protected override object GetValue()
        {
            // Reads through the caller's getter on every access. Nothing is cached, so Value
            // reflects the external source each time it is read.
            return getValue();
        }

        protected override void SetValue(
            object value)
        {
            // A null setter delegate drops the write, but the base Value setter still runs
            // validation and raises Changed afterwards.
            setValue?.Invoke(value);
        }


        protected override void OnDispose()
        {
            // Either one may be null when the descriptor named no such type. Base disposal runs
            // last, so the context handler is detached after these are disposed.
            optionsProvider?.Dispose();
            enabler?.Dispose();

            base.OnDispose();
        }


        protected override void SetupValidation()
        {
            // The base validators (required text and regex) are registered first, so they run
            // before the custom validator in each pass.
            base.SetupValidation();

            if (descriptor.Validator != null)
            {
                var validator = descriptor.Validator.CreateInstance<IFormPropertyValidator>();
                // The context is set before registration, so the instance is ready for the first
                // validation pass that Initialize runs.
                validator.Context = Context;

                validators.Add(() => validator.Validate());
            }
        }
        protected override void SetupOptions()
        {
            if (descriptor.Options == null)
                return;

            // HasOptions makes the base AutomationValue setter match incoming tokens against the
            // options instead of converting them to Type.
            HasOptions = true;

            optionsProvider = descriptor.Options.CreateInstance<IFormPropertyOptionsProvider>();
            optionsProvider.Context = Context;

            // Provider notifications are passed on as a PropertyChanged for Options, so bindings
            // read the list again.
            optionsProvider.OptionsChanged += (_, __) =>
            {
                NotifyOptionsChanged();
            };

            // An empty field defaults to the first option. This goes through the Value setter, so
            // the validators registered earlier run and Changed fires. With an empty list the
            // value is set to null again.
            if (Value == null)
            {
                Value = Options?.FirstOrDefault();
            }
        }

        protected override void SetupEnabler()
        {
            if (descriptor.Enabler == null)
                return;

            enabler = descriptor.Enabler.CreateInstance<IFormPropertyEnabler>();
            enabler.Context = Context;

            // IsEnabled follows the enabler only from its first change on. The enabler's state at
            // setup is not copied, so IsEnabled keeps its default true until then.
            enabler.IsEnabledChanged += (_, __) =>
            {
                IsEnabled = enabler.IsEnabled;
            };
        }


        //  Component - Constructor
        //
        public FormProperty(
            object context,
            Type type,
            string name,
            IFormPropertyDescriptor descriptor,
            Func<object> getValue,
            Action<object> setValue) :
                base(
                    context,
                    type,
                    name)
        {
            // A descriptor without an Id gets a fresh unique id, so two properties built from the
            // same id-less descriptor still have different ids.
            Id = descriptor.Id ?? UniqueIdHelper.NewString();

            CaptionStringId = descriptor.CaptionStringId;
            Caption = descriptor.Caption;
            Category = descriptor.Category;
            Description = descriptor.Description;

            Unit = descriptor.Unit;

            ShowIsRequiredText = descriptor.ShowIsRequiredText;

            Usage = descriptor.Usage;
            RadioGroup = descriptor.RadioGroup;

            MinValue = descriptor.MinValue;
            MaxValue = descriptor.MaxValue;

            Increment = descriptor.Increment;

            BrowseParameter = descriptor.BrowseParameter;

            BrowsingKey = descriptor.BrowsingKey;
            BrowsingFilter = descriptor.BrowsingFilter;

            TrueLabel = descriptor.TrueLabel;
            FalseLabel = descriptor.FalseLabel;

            HelpContext = descriptor.HelpContext;
            HelpContent = descriptor.HelpContent;

            IsSelectionRequestEnabled = descriptor.IsSelectionRequestEnabled;

            PlaceholderText = descriptor.PlaceholderText;

            ValidationErrorText = descriptor.ValidationErrorText;
            // The pattern is compiled once here. The base regex validator treats a null
            // ValidationRegex as always passing.
            if (descriptor.ValidationRegex != null)
                ValidationRegex = new System.Text.RegularExpressions.Regex(descriptor.ValidationRegex);

            this.getValue = getValue;
            this.setValue = setValue;

            // The descriptor is kept for the Setup overrides, which run later from Initialize and
            // not from this constructor.
            this.descriptor = descriptor;
        }


        //  Fields
        //
        private readonly Func<object> getValue;
        private readonly Action<object> setValue;

        private IFormPropertyOptionsProvider optionsProvider;
        private IFormPropertyEnabler enabler;

        private IFormPropertyDescriptor descriptor;
    }


    /// <summary>
    /// Typed view over FormProperty whose Type is always typeof(TValue).
    /// </summary>
    public class FormProperty<TValue> :
        FormProperty,
        ILoggable
    {
        //  Properties
        //
        public new TValue Value
        {
            // Direct cast: a stored value of another type throws InvalidCastException, and a null
            // stored value throws when TValue is a value type.
            get => (TValue)base.Value;
            set
            {
                // Exceptions from the base setter, for example from the setter delegate or a
                // validator, are logged and swallowed. The property keeps whatever state it
                // reached. This applies only when a caller uses this typed Value, because it hides
                // the base member.
                try
                {
                    base.Value = value;
                }
                catch (Exception e)
                {
                    this.LogError(e);
                }
            }
        }


        //  Constructor - Component
        //
        public FormProperty(
            object context,
            string name,
            IFormPropertyDescriptor descriptor,
            Func<object> getValue,
            Action<object> setValue) :
                base(
                    context,
                    typeof(TValue),
                    name,
                    descriptor,
                    getValue,
                    setValue)
        {
        }
    }
}
