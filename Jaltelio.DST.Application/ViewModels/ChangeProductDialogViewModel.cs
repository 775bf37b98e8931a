/*
 * Drives a dialog that picks a product, then one of that product's profiles, plus a
 * discard-sessions flag. OnCreated builds the product options once from the product service, and
 * Setup must be called afterwards to choose the starting product. A product change, through the
 * change callback on SelectedProductOption or the direct call in Setup, rebuilds the profile
 * options from the profile service and selects the first profile. The two nested providers give
 * the form the current option arrays, so an array must be replaced before the form is told its
 * options changed.
 */
using System.Linq;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;


namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class ChangeProductDialogViewModel : DialogViewModelBase
    {
        [Import(Required = true)]
        private readonly IProductServices _productServices = null;
        [Import(Required = true)]
        private readonly IProfileServices _profileServices = null;
        /// <summary>
        /// Defaults to true, so sessions are discarded unless the user clears the box.
        /// </summary>
        private bool _discardSessions = true;

        private SelectableOption<IProduct> _selectedProductOption;
        private SelectableOption<IProduct>[] _availableProductsOptions;
        private SelectableOption<Profile> _selectedProfileOption;
        private SelectableOption<Profile>[] _availableProfileOptions;

        public override string Title => "Change product";

        public Profile SelectedProfile => _selectedProfileOption?.Value;
        public IProduct SelectedProduct => SelectedProductOption?.Value;
        /// <summary>
        /// Stays false unless Setup is called without a product; nothing here sets it back to
        /// false.
        /// </summary>
        public bool IsProductSelectionAvailable { get; set; }

        [FormProperty("Product", ShowIsRequiredText = true, Options = typeof(ProductOptions))]
      
        private SelectableOption<IProduct> SelectedProductOption
        {
            get => _selectedProductOption;
            // OnSelectedProductChanged is passed as the change callback, which is how picking
            // another product rebuilds the profile list.
            set => SetPropertyBackingField( ref _selectedProductOption, value, OnSelectedProductChanged );
        }

        [FormProperty("Profile", ShowIsRequiredText = true, Options = typeof(ProfileOptions))]
        private SelectableOption<Profile> SelectedProfileOption
        {
            get => _selectedProfileOption;
            set => SetPropertyBackingField( ref _selectedProfileOption, value );
        }

        [FormProperty( "Discard sessions", ShowIsRequiredText = true)]
        public bool DiscardSessions
        {
            get => _discardSessions;
            set => SetPropertyBackingField(ref _discardSessions, value);
        }

        protected override void OnCreated()
        {
            _availableProductsOptions = _productServices.GetProducts().Select( p => new SelectableOption<IProduct>( p.Meta.Title, p ) ).ToArray();
            base.OnCreated();
        }

        public void Setup( IProduct selectedProduct )
        {
            // With no product given, the user may choose one and the first product is preselected;
            // if the product list is empty the option is null.
            if( selectedProduct == null )
           {
                IsProductSelectionAvailable = true;
                SelectedProductOption = _availableProductsOptions.FirstOrDefault();

                return;
            }

            // Matches by Id rather than by reference; if no product has that Id the option becomes
            // null.
            SelectedProductOption = _availableProductsOptions.FirstOrDefault( p => p.Value.Id == selectedProduct.Id );
            UpdateProfileOptions();
        }

        private void OnSelectedProductChanged()
        {
            UpdateProfileOptions();
        }

        private void UpdateProfileOptions()
        {
            // Cleared first so that a profile of the previous product is not left selected while
            // the option list is replaced.
            SelectedProfileOption = null;
            // A null result from the profile service leaves the array null, which ends with no
            // profile selected.
            _availableProfileOptions = _profileServices.GetProfilesForProduct(SelectedProduct.Id)?.Select(p => new SelectableOption<Profile>(p.DisplayName, p)).ToArray();

            var formPropertyViewModel = GetFormPropertyViewModel( "SelectedProfileOption" );
            // The profile field is told to re-query ProfileOptions only after the array has been
            // replaced.
            formPropertyViewModel?.Model.NotifyOptionsChanged();
               
            SelectedProfileOption = _availableProfileOptions?.FirstOrDefault();
        }

        private class ProductOptions : FormPropertyOptionsProviderBase<ChangeProductDialogViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions() => Context._availableProductsOptions;
        }

        private class ProfileOptions : FormPropertyOptionsProviderBase<ChangeProductDialogViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions() => Context._availableProfileOptions;
        }
    }
}
