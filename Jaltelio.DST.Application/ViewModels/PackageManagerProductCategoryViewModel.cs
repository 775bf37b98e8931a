/*
 * Groups the firmware package rows that belong to one product category, with the caption taken
 * from the product's title. Adding or removing a package changes the observable collection, then
 * re-sorts the rows by display name, resets each row's even/odd flag from its new index and raises
 * a change notification for the exposed sequence.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Help;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class PackageManagerProductCategoryViewModel : ViewModelBase< IProductMeta >
    {
		public string Caption =>
            this.Model.Title;

        public IEnumerable< PackageManagerFirmwarePackageViewModel > FirmwarePackageViewModels =>
            this.firmwarePackageViewModels;

        public void AddFirmwarePackage( IFirmwarePackage firmwarePackage )
        {
            // Rows are created through the view-model factory, and this category owns them, which
            // is why RemoveFirmwarePackage disposes them.
            var vm = this.GetViewModelFactory< PackageManagerFirmwarePackageViewModel >().CreateViewModel( firmwarePackage );
            this.firmwarePackageViewModels.Add( vm );
            this.UpdateFirmwarePackageViewModels();
        }

        public bool RemoveFirmwarePackage( IFirmwarePackage firmwarePackage )
        {
            // The match compares the model by reference. An unknown package logs a warning and
            // returns false with the list unchanged.
            var firmwarePackageViewModel = this.firmwarePackageViewModels.FirstOrDefault( vm => vm.Model == firmwarePackage );
            if( firmwarePackageViewModel is null )
            {
                this.LogWarning( $"Unable to find view model for firmware package: \"{firmwarePackage.Name}\"." );
                return false;
            }
            this.firmwarePackageViewModels.Remove( firmwarePackageViewModel );
            firmwarePackageViewModel.Dispose();
            this.UpdateFirmwarePackageViewModels();
            return true;
        }

        private readonly ObservableCollection< PackageManagerFirmwarePackageViewModel > firmwarePackageViewModels = new ObservableCollection<PackageManagerFirmwarePackageViewModel>();

        private void UpdateFirmwarePackageViewModels()
        {
            // Flags are assigned after sorting so that alternation follows the new order; if they
            // were set before the sort, they would describe positions that no longer hold.
            this.firmwarePackageViewModels.SortBy( vm => vm.DisplayName );
            this.firmwarePackageViewModels.ForEach( ( vm, i ) => vm.IsEven = i.IsEven() );
            this.NotifyPropertyChanged( nameof( this.FirmwarePackageViewModels ) );
        }
    }
}
