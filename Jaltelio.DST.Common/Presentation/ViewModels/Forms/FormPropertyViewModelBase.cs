/*
 * Wraps one IFormProperty model for a form editor. Most members pass model values straight
 * through, while the Value setter converts editor input to the model's type and skips writes that
 * leave the value unchanged. A real write goes through OnValueChanged, which re-notifies the
 * validation state and raises ValueChanged. A Changed event from the model instead calls
 * NotifyChanged, which refreshes every property; that handler is attached and removed in the
 * subscribe and unsubscribe hooks. HasHelp is checked once in OnCreated, and help text is fetched
 * only when LoadHelpCommand runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Jaltelio.DST.Help;
using Jaltelio.DST.Utilities;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Commands;

using JaltelioDecl = Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    public abstract class FormPropertyViewModelBase : ViewModelBase<IFormProperty>, IFormPropertyViewModel
    {
        #region Fields

        private HelpInfo _helpInfo;

        [JaltelioDecl.Import(true)]
        private readonly IHelpServices _helpServices;

        private Boolean _isVisible = true;
        
        #endregion
        #region Constructors

        protected FormPropertyViewModelBase()
        {
            this.BrowseCommand = this.Commands.CreateCommand("browse", this.HandleBrowse);
            this.LoadHelpCommand = this.Commands.CreateAsyncCommand("load-help", this.LoadHelpAsync);
            // SetValueCommand has a null name and takes a delegate, so the value is read only when
            // the command executes.
            this.SetValueCommand = this.Commands.CreateCommand<Func<Object>>(null, this.HandleSetValue);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual Uri DescriptionImageUri => null;

        public virtual Object Value
        {
            get => this.Model.Value;
            set
            {
                // A text editor gives text, a range editor a double: turn it into the property's type.
                if ((value is String || value is Double) && this.Model.Type != typeof(String) && this.Model.Type != typeof(Object))
                {
                    // For example, the text "5" on an Int32 property becomes 5 before the
                    // comparison below, so an equal value is still recognized and not written
                    // again.
                    value = ConversionHelper.Convert(value, this.Model.Type);
                }

                // The old value is captured before the write so OnValueChanged receives both
                // values.
                var prevValue = this.Model.Value;
                // When SafeEquals reports the values equal, no model write, notification or event
                // happens.
                if (prevValue.SafeEquals(value))
                {
                    return;
                }

                this.Model.Value = value;
                this.OnValueChanged(prevValue, value);
            }
        }

        public String Name => this.Model.Name;
        /// <summary>
        /// A localized string for the caption id wins; the model's own Caption is used when
        /// Strings.Get returns null.
        /// </summary>
        public String Caption => Strings.Get(this.Model.CaptionStringId) ?? this.Model.Caption;

        public ICommand BrowseCommand { get; }
        public ICommand LoadHelpCommand { get; }
        public ICommand SetValueCommand { get; }

        public Boolean IsReadOnly => this.Model.IsReadOnly;
        public Boolean IsEnabled => this.Model.IsEnabled;
        public Boolean IsValueValid => this.Model.IsValueValid;
        /// <summary>
        /// HasErrors and HasWarnings re-filter Validations on each read.
        /// </summary>
        public Boolean HasErrors => this.ErrorValidations.Any();
        public Boolean HasWarnings => this.WarningValidations.Any();

        /// <summary>
        /// Model bounds win. Otherwise an Int32 property gets 0, Int32.MaxValue and increment 1,
        /// and any other type gets 0.0, Double.MaxValue and 0.01.
        /// </summary>
        public Object MinValue => this.Model.MinValue ?? this.GetDefaultMinValue();
        public Object MaxValue => this.Model.MaxValue ?? this.GetDefaultMaxValue();
        public Object Increment => this.Model.Increment ?? this.GetDefaultIncrement();
        /// <summary>
        /// Only bounds supplied by the model count, so the defaults returned by MinValue and
        /// MaxValue never make HasRange true.
        /// </summary>
        public Boolean HasRange => this.Model.MinValue != null && this.Model.MaxValue != null;

        public String Formatting => this.Model.Formatting;

        public String TrueLabel => this.Model.TrueLabel;
        public String FalseLabel => this.Model.FalseLabel;

        /// <summary>
        /// Set once in OnCreated; later changes to HelpContext or HelpContent do not update it.
        /// </summary>
        public Boolean HasHelp { get; private set; }

        public Boolean IsVisible
        {
            get => this._isVisible;
            set => this.SetPropertyBackingField(ref this._isVisible, value);
        }

        public HelpInfo HelpInfo
        {
            get => this._helpInfo;
            set => this.SetPropertyBackingField(ref this._helpInfo, value);
        }

        public Boolean IsSelectionRequestEnabled => this.Model.IsSelectionRequestEnabled;

        public String PlaceholderText => this.Model.PlaceholderText;
        public String ValidationErrorText => this.Model.ValidationErrorText;
        public String FallbackValue => this.Model.FallbackValue;

        public String BrowsingKey => this.Model.BrowsingKey;
        public String BrowsingFilter => this.Model.BrowsingFilter;

        public IEnumerable<FormPropertyValidation> Validations => this.Model.Validations;

        public IEnumerable<FormPropertyValidation> ErrorValidations => this.Validations.Where(v => v.Status == FormPropertyValidationStatus.Error);
        public IEnumerable<FormPropertyValidation> WarningValidations => this.Validations.Where(v => v.Status == FormPropertyValidationStatus.Warning);

        #endregion
        #region Events

        public event EventHandler ValueChanged;
        
        #endregion
        #region Methods

        /// <summary>
        /// Refreshes all bindings and raises ValueChanged; the model's Changed handler calls this.
        /// </summary>
        public void NotifyChanged()
        {
            this.NotifyAllPropertiesChanged();
            this.ValueChanged.Raise(this);
        }

        #endregion
        #region To Override

        protected override void OnCreated()
        {
            base.OnCreated();
            this.HasHelp = this._helpServices.HasHelp(this.Model.HelpContext, this.Model.HelpContent);
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            this.Model.Changed += this.HandleModelChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            // The handler is detached before base cleanup, the reverse of the subscribe order.
            this.Model.Changed -= this.HandleModelChanged;
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// In this class only the Value setter calls this, after a real change; changes that come
        /// from the model go through NotifyChanged instead.
        /// </summary>
        protected virtual void OnValueChanged(Object prevValue, Object newValue)
        {
            this.NotifyPropertyChanged(nameof(this.Validations));
            this.NotifyPropertyChanged(nameof(this.ErrorValidations));
            this.NotifyPropertyChanged(nameof(this.WarningValidations));
            this.NotifyPropertyChanged(nameof(this.IsValueValid));
            this.NotifyPropertyChanged(nameof(this.HasErrors));
            this.NotifyPropertyChanged(nameof(this.HasWarnings));
            this.ValueChanged.Raise(this);
        }

        #region Default Values

        private Object GetDefaultMinValue()
        {
            if (this.Model.Type == typeof(Int32))
            {
                return 0;
            }

            return 0.0;
        }

        private Object GetDefaultMaxValue()
        {
            if (this.Model.Type == typeof(Int32))
            {
                return Int32.MaxValue;
            }

            return Double.MaxValue;
        }

        private Object GetDefaultIncrement()
        {
            if (this.Model.Type == typeof(Int32))
            {
                return 1;
            }

            return 0.01;
        }

        #endregion

        #endregion
        #region Helpers

        #region Command Handlers

        private void HandleBrowse()
        {
            this.Model.Browse();
        }

        private async Task LoadHelpAsync()
        {
            // The loaded help is stored through the HelpInfo setter rather than the field.
            this.HelpInfo = await this._helpServices.LoadHelpAsync(this.Model.HelpContext, this.Model.HelpContent);
        }

        private void HandleSetValue(Func<Object> getValue)
        {
            // Going through Value applies the same conversion and unchanged-value check as a
            // direct edit.
            this.Value = getValue();
        }

        #endregion

        /// <summary>
        /// Any model change, whatever e reports, refreshes every property.
        /// </summary>
        private void HandleModelChanged(Object sender, FormPropertyChangedEventArgs e)
        {
            this.NotifyChanged();
        }
        #endregion
    }
}
