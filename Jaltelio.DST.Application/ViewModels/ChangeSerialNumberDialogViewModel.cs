/*
 * Backs a dialog that edits a device's serial number and lets the user pick a product version.
 * OnCreated reads the device's current sales code and version elements, builds the version options
 * from the product's versions, and preselects a matching one. The nested options provider hands
 * that array to the form field, and the nested validator checks the serial number whenever the
 * form validates it. SelectedVersion exposes the chosen option's value.
 */
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Forms;
using System.Linq;
using System.Collections.Generic;
using Jaltelio.DST.Presentation.ViewModels.Dialog;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class ChangeSerialNumberDialogViewModel : DialogViewModelBase<IDevice>
    {
        private string _serialNumber;
        private SelectableOption<string> _selectedVersionOption;
        private SelectableOption<string>[] _availableVersionOptions;

        private class VersionOptions : FormPropertyOptionsProviderBase<ChangeSerialNumberDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions()
            {
                // Returns the array built in OnCreated, so the options are null until that method
                // has run.
                return Context._availableVersionOptions;
            }
        }

        private class SerialNumberValidator : FormPropertyValidatorBase<ChangeSerialNumberDialogViewModel>
        {
            public override IEnumerable<FormPropertyValidation> Validate()
            {
                // A null serial gives null, which is not equal to 7, so a null, empty or
                // wrong-length value reports the length error.
                if (Context.SerialNumber?.Length != 7)
                {
                    yield return new FormPropertyValidation(FormPropertyValidationStatus.Error,
                        $"{Context.Strings.Get("TheNumberOfDigitsMustBe")} 7");
                }

                // The "is false" test skips a null serial, so null yields only the length error,
                // while "12a4567" yields only the digit error.
                if (Context.SerialNumber?.All(c => char.IsDigit(c)) is false)
                {
                    yield return new FormPropertyValidation(FormPropertyValidationStatus.Error,
                        Context.Strings.Get("TheValueMustBeDigit"));
                }
            }
        }

        // Title of the dialog.
        public override string Title => Strings.Get("SetSerialNumber");

        // Signals that product selection is available or unavailable.
        public bool IsProductSelectionAvailable { get; set; }

        // The selected version.
        public string SelectedVersion => SelectedVersionOption?.Value;

        [FormProperty("ProductType", ShowIsRequiredText = true, Options = typeof(VersionOptions))]
        private SelectableOption<string> SelectedVersionOption
        {
            get => _selectedVersionOption;
            // Each change also runs OnSelectedVersionChanged through the base setter.
            set => SetPropertyBackingField(ref _selectedVersionOption, value, OnSelectedVersionChanged);
        }

        // The serial number to set.
        [FormProperty("SerialNumber", ShowIsRequiredText = true, Validator = typeof(SerialNumberValidator))]
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetPropertyBackingField(ref _serialNumber, value);
        }

        private void OnSelectedVersionChanged()
        {

        }

        protected override void OnCreated()
        {
            // Falls back to the product's sales code when the device has no sales element value.
            var machSerSales = Model.GetDeviceElementValue("MachSerSales")?.ToString() ?? Model.Product.SalesCode;
            var machSerVersion = Model.GetDeviceElementValue("MachSerVersion")?.ToString();

            // Each option pairs the combined string, such as "AB.2" for sales code "AB" and
            // version "2", with the bare version.
            _availableVersionOptions = Model.Product.Versions
                .Select(v => new SelectableOption<string>(machSerSales + "." + v, v))
                .ToArray();

            // The first option whose value contains the device's version is chosen; with no
            // version element, or no match, nothing is selected.
            SelectedVersionOption = _availableVersionOptions.Where(x => machSerVersion != null && x.Value.Contains(machSerVersion)).FirstOrDefault();

            // The base hook runs after the options and selection exist.
            base.OnCreated();
        }
    }
}
