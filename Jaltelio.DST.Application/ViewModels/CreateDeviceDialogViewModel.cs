/*
 * Dialog for adding a device: the user types a name and picks a product from options built from
 * the product services. OnCreated loads the products into an option array, and the nested options
 * provider hands that array to the form. The nested validator rejects a name already in
 * ExistingDeviceNames, which stays empty unless a caller sets it.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using System.Threading.Tasks;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(ComponentLifeStyle.Transient)]
    public class CreateDeviceDialogViewModel : DialogViewModelBase
    {
        private string deviceName;
        private SelectableOption<IProduct> selectedProductOption;
        SelectableOption<IProduct>[] availableProductsOptions;

        /// <summary>
        /// Null until an option is chosen, through the null-conditional access.
        /// </summary>
        public IProduct SelectedProduct => selectedProductOption?.Value;

        [Import(true)]
        private readonly IProductServices productServices;

        public override string Title => Strings.Get("AddProduct");

        public string[] ExistingDeviceNames { get; set; } = new string[0];

        [FormProperty("Name", "", ShowIsRequiredText = true, Validator = typeof(DeviceNameValidator))]
        public string DeviceName { get { return deviceName; } set { SetPropertyBackingField(ref deviceName, value); } }

        /// <summary>
        /// Private, yet still a form property; callers see the chosen product only through
        /// SelectedProduct.
        /// </summary>
        [FormProperty("Product", "", ShowIsRequiredText = true, Options = typeof(ProductOptions))]
        private SelectableOption<IProduct> SelectedProductOption { get { return selectedProductOption; } set { SetPropertyBackingField(ref selectedProductOption, value); } }

        protected override void OnCreated()
        {
            // Each product becomes an option labelled with its meta title. ToArray fixes the list
            // at creation, so products added afterwards do not appear in this dialog.
            availableProductsOptions = productServices.GetProducts().Select(p => new SelectableOption<IProduct>(p.Meta.Title, p)).ToArray();
            // The array is filled before the base creation runs, so whatever the base does at that
            // point already finds the options.
            base.OnCreated();
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return "create-device-dialog";
        }

        class DeviceNameValidator : FormPropertyValidatorBase<CreateDeviceDialogViewModel>
        {
            public override IEnumerable<FormPropertyValidation> Validate()
            {
                // Array Contains uses ordinal, case-sensitive equality, so with {"Pump"} the name
                // "pump" passes. A null name passes unless the array itself holds null.
                if (Context.ExistingDeviceNames.Contains(Context.DeviceName))
                {
                    yield return new FormPropertyValidation(FormPropertyValidationStatus.Error, string.Format(Context.Strings.Get("ThisNameAlreadyExist"), Context.DeviceName));
                }
            }
        }

        class ProductOptions : FormPropertyOptionsProviderBase<CreateDeviceDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions() => Context.availableProductsOptions;
        }
    }
}
