/*
 * Shared core of a form field. It holds display metadata, routes Value through the abstract
 * GetValue and SetValue, and keeps a set of validation results that is rebuilt after each write.
 * Subclasses fill the metadata in their constructors. Initialize must then be called once, so the
 * Setup hooks register validators, a default increment, options and an enabler before the first
 * validation pass. A handler on the context's PropertyChanged turns changes to the member named
 * Name into Value notifications, and OnDispose removes it. AutomationValue converts Value to and
 * from JSON tokens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.Automation;
using Jaltelio.DST.Json;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Forms
{
    public abstract class FormPropertyBase :
        ObservableBase,
        IFormProperty
    {
        //  Events
        //
        public event EventHandler<FormPropertyChangedEventArgs> Changed;


        //  Constructor
        //
        protected FormPropertyBase(
            object context,
            Type type,
            string name)
        {
            Context = context;

            // Paired with the removal in OnDispose, which detaches the same handler.
            Context.As<INotifyPropertyChanged>(n =>
            {
                n.PropertyChanged += OnContextPropertyChanged;
            });

            Type = type;
            Name = name;
        }


        //  Properties
        //
        public object Context { get; }

        public string Id { get; protected set; }

        public Type Type { get; }

        public string Name { get; }

        public string CaptionStringId { get; protected set; }
        public string Caption { get; protected set; }
        /// <summary>
        /// Empty rather than null by default, although derived constructors may overwrite it from a
        /// descriptor.
        /// </summary>
        public string Category { get; protected set; } = "";
        public string Description { get; protected set; }

        public string Unit { get; protected set; }

        public bool ShowIsRequiredText { get; protected set; }

        public FormPropertyUsage Usage { get; protected set; }
        public object MinValue { get; protected set; }
        public object MaxValue { get; protected set; }

        public object Increment { get; protected set; }

        public string Formatting { get; protected set; }

        public string RadioGroup { get; protected set; }

        public object BrowseParameter { get; protected set; }

        public string BrowsingKey { get; protected set; }
        public string BrowsingFilter { get; protected set; }

        public Regex ValidationRegex { get; protected set; }



        public bool HasOptions { get; protected set; }
        public bool IsReadOnly { get; protected set; }
        public bool IsEnabled
        {
            get => _isEnabled;
            protected set => this.SetPropertyBackingField(
                    ref _isEnabled,
                    value);
        }

        public string TrueLabel { get; protected set; }
        public string FalseLabel { get; protected set; }

        public string HelpContext { get; protected set; }
        public string HelpContent { get; protected set; }

        public bool IsSelectionRequestEnabled { get; protected set; }

        public string PlaceholderText { get; protected set; }

        public string FallbackValue { get; protected set; }


        public object Value
        {
            get => GetValue();
            set
            {
                // Read-only fields ignore writes silently: there is no validation, no Changed
                // event and no notification.
                if (IsReadOnly)
                    return;

                // Captured through GetValue before the write, so Changed can report both the old
                // and the new value.
                var oldValue = Value;

                SetValue(value);

                // Validation runs before Changed and PropertyChanged, so handlers of either event
                // already see the current IsValueValid and Validations.
                PerformValidation();

                OnChanged(
                    oldValue,
                    value);

                // Raised even when the new value equals the old one, because there is no equality
                // check.
                NotifyPropertyChanged("Value");
            }
        }
        public JToken AutomationValue
        {
            get
            {
                var value = Value;

                // An option is unwrapped once to its underlying value. Comparison accessors are
                // then unwrapped repeatedly, since one may wrap another, before the result is
                // converted to JSON.
                if (value is ISelectableOption selectableValue)
                    value = selectableValue.Value;

                while (value is IAutomationComparisonValueAccessor comparisonValueAccessor)
                    value = comparisonValueAccessor.Value;

                return value.ToJToken();
            }
            set
            {
                // Any exception is caught and dropped, whether it comes from conversion, from Cast
                // on items that are not options, or from the Value setter. Automation writes
                // therefore never throw.
                try
                {
                    if (value == null)
                    {
                        Value = null;
                        return;
                    }

                    // With options, the token must match an option by
                    // AutomationHelper.CompareValues. The first match is assigned; with no match,
                    // Value is left untouched.
                    if (HasOptions)
                    {
                        var option = Options.Cast<ISelectableOption>()
                            .FirstOrDefault(o => AutomationHelper.CompareValues(
                                value,
                                o.Value));

                        if (option != null)
                            Value = option;
                    }
                    else
                    {
                        // Without options, the token is converted straight to the property's Type.
                        // For example, a token 5 for an int property gives 5.
                        Value = value.ToObject(Type);
                    }
                }
                catch
                {
                }
            }
        }

        public string ValidationErrorText { get; protected set; }


        /// <summary>
        /// Only Error status counts. Findings with any other status keep this true, and so does an
        /// empty set.
        /// </summary>
        public bool IsValueValid => _validations.All(v => v.Status != FormPropertyValidationStatus.Error);

        public IEnumerable<FormPropertyValidation> Validations => _validations;


        /// <summary>
        /// Empty by default; FormProperty overrides it with the options provider's list.
        /// </summary>
        public virtual IEnumerable<object> Options => new object[0];




        //  Methods
        //
        public void Initialize()
        {
            // Call after construction, because derived constructors set the fields these hooks
            // read. The order matters: validators exist before SetupOptions may assign a default
            // value. The closing PerformValidation fills Validations even when nothing was
            // written.
            SetupValidation();
            SetupIncrement();
            SetupOptions();
            SetupEnabler();

            PerformValidation();
        }

        public void Update()
        {
            // Raises change notifications for every property, so bindings read everything again,
            // including the getter-backed Value.
            NotifyAllPropertiesChanged();
        }


        /// <summary>
        /// Does nothing unless the context implements IFormPropertyBrowseCallback.
        /// </summary>
        public void Browse()
        {
            (Context as IFormPropertyBrowseCallback)?.NotifyBrowse(BrowseParameter);
        }

        public void NotifyOptionsChanged()
        {
            NotifyPropertyChanged("Options");
        }


        protected override void OnDispose()
        {
            Context.As<INotifyPropertyChanged>(n =>
            {
                n.PropertyChanged -= OnContextPropertyChanged;
            });

            base.OnDispose();
        }


        protected virtual void SetupValidation()
        {
            // Required check: a non-string value passes whenever it is non-null. A string passes
            // only if it has a non-whitespace character, so null, "" and "  " each produce one
            // Error.
            if (ShowIsRequiredText)
                validators.Add(() =>
                {
                    var value = Value;

                    if (value != null)
                    {
                        if (value is string stringValue)
                        {
                            if (!string.IsNullOrWhiteSpace(stringValue))
                                return null;
                        }
                        else
                            return null;
                    }

                    // The message comes from the context's Strings only when the context is a
                    // ViewModelBase. Otherwise the Error carries a null description.
                    var valueIsRequired = (Context as ViewModelBase)?.Strings?.Get("#u_009808|A value is required.");

                    return new[]
                    {
                        new FormPropertyValidation(
                            FormPropertyValidationStatus.Error,
                            valueIsRequired)
                    };
                });

            // Always registered. With no regex the test is null != false, which is true, so the
            // check passes. A null Value is tested as the empty string; for example, pattern ^\d+$
            // with a null Value does not match and yields an Error.
            validators.Add(() =>
            {
                if (ValidationRegex?.IsMatch(Value?.ToString() ?? "") != false)
                    return null;

                // Falls back to "Invalid value." when no lookup is possible or the lookup returns
                // null.
                var invalidValue = (Context as ViewModelBase)?.Strings?.Get(ValidationErrorText);

                return new[]
                {
                    new FormPropertyValidation(
                        FormPropertyValidationStatus.Error,
                        invalidValue ?? "Invalid value.")
                };
            });
        }

        protected virtual void SetupIncrement()
        {
            // An increment given by the descriptor is kept; otherwise a step is chosen from Type.
            if (Increment != null)
                return;

            // double and float step by 0.01. Every other type, including decimal and the integer
            // types, gets the boxed int 1.
            if (Type == typeof(double))
            {
                Increment = 0.01;
            }
            else
            if (Type == typeof(float))
            {
                Increment = 0.01f;
            }
            else
            {
                // Default
                Increment = 1;
            }
        }

        protected virtual void SetupOptions()
        {
        }

        protected virtual void SetupEnabler()
        {
        }


        protected virtual void OnChanged(
            object oldValue,
            object newValue)
        {
            // newValue is the value passed to the setter, not a value read again through GetValue.
            // It can therefore differ from what the getter now returns.
            Changed.Raise(this, new FormPropertyChangedEventArgs(
                oldValue,
                newValue));
        }


        protected abstract object GetValue();
        protected abstract void SetValue(object value);



        private void PerformValidation()
        {
            // Results are rebuilt from scratch on each pass. A validator that returns null adds no
            // findings.
            _validations.Clear();

            foreach (var v in validators)
            {
                var list = v();

                if (list != null)
                    _validations.AddRange(list);
            }
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the context member that shares this property's Name matters. For
            // example, a property named "Width" reacts to a "Width" change and raises it again as
            // "Value".
            if (e.PropertyName != Name)
                return;

            NotifyPropertyChanged("Value");
        }



        //  Fields
        //
        private bool _isEnabled = true;
        /// <summary>
        /// A set, so equal findings (same status and description) from different validators appear
        /// only once.
        /// </summary>
        private readonly ISet<FormPropertyValidation> _validations = new HashSet<FormPropertyValidation>();
        /// <summary>
        /// Protected so that subclasses can append checks in their SetupValidation overrides. The
        /// checks run in list order.
        /// </summary>
        protected readonly List<Func<IEnumerable<FormPropertyValidation>>> validators = new List<Func<IEnumerable<FormPropertyValidation>>>();
    }
}
