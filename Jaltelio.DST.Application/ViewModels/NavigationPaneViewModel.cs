/*
 * Builds the navigation pane's fixed menu items and a list of recently connected devices, and
 * keeps that list in step with device events. OnReadyAsync subscribes to the device service's
 * connected, disconnected and deleted events, then creates five menu items whose selection is
 * handed to the ancestor MainWindowViewModel. Each device handler runs its work on the UI thread:
 * it adds, refreshes or removes active-connection view models, trims the list to the configured
 * maximum and switches menu state. OnDispose removes the same three handlers and disposes whatever
 * connection view models remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Settings;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(ComponentLifeStyle.Transient)]
    public class NavigationPaneViewModel : ViewModelBase
    {
        public NavigationPaneViewModel()
        {
        }

        public IEnumerable<NavigationPaneMenuItemViewModel> MenuItemViewModels
        {
            get { return _menuItemViewModels; }
        }

        public IEnumerable<NavigationPaneActiveConnectionViewModel> ActiveConnectionViewModels
        {
            get { return _activeConnectionViewModels; }
        }

        /// <summary>
        /// The menu items are created in this order, and "sites" is the only one passed selected:
        /// true. CreateMenuItemViewModel is async void, so its SelectAsync call is not awaited here
        /// and may finish after OnReadyAsync returns.
        /// </summary>
        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync( );

            // These three subscriptions are removed in OnDispose; any handler added here must be
            // removed there as well.
            _deviceServices.DeviceConnected += HandleDeviceConnected;
            _deviceServices.DeviceDisconnected += HandleDeviceDisconnected;
            _deviceServices.DeviceDeleted += HandleDeviceDeleted;

            CreateMenuItemViewModel(
                    "connect",
                    "ConnectToDevice",
                    ResourceUris.NavigationConnectUnselected,
                    ResourceUris.NavigationConnectSelected,
                selected: false,
                vm => vm.ConnectToDeviceAsync);

            CreateMenuItemViewModel(
                    "sites",
                    "MySites",
                    ResourceUris.NavigationSitesUnselected,
                    ResourceUris.NavigationSitesSelected,
                selected: true,
                vm => vm.ShowMySitesAsync);

            CreateMenuItemViewModel(
                "package-manager",
                "PackageManager",
                ResourceUris.PackageImage,
                ResourceUris.PackageSelectedImage,
                selected: false,
                vm => vm.ShowPackageManagerAsync);
            
            CreateMenuItemViewModel(
                    "settings",
                    "Settings",
                    ResourceUris.NavigationSettingsUnselected,
                    ResourceUris.NavigationSettingsSelected,
                selected: false,
                vm => vm.ShowSettingsAsync);

            CreateMenuItemViewModel(
                    "support",
                    "Support",
                    ResourceUris.NavigationSupportUnselected,
                    ResourceUris.NavigationSupportSelected,
                selected: false,
                vm => vm.ShowSupportAsync);
        }

        protected override async Task<String> GetAutomationContextPathAsync()
        {
            return "navigation";
        }

        /// <summary>
        /// Automation gets the main window's back command plus one command per menu item,
        /// registered under that item's name.
        /// </summary>
        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( );

            context.WithCommand(mainWindowViewModel.BackCommand);

            foreach (var menuItemViewModel in MenuItemViewModels)
            {
                // Each registered command runs the item's SelectCommand with a default argument.
                context.WithCommand(menuItemViewModel.Name, ( ) => menuItemViewModel.SelectCommand.Execute(default));
            }
        }

        protected override void OnDispose()
        {
            _deviceServices.DeviceConnected -= HandleDeviceConnected;
            _deviceServices.DeviceDisconnected -= HandleDeviceDisconnected;
            _deviceServices.DeviceDeleted -= HandleDeviceDeleted;

            // The collection is copied to an array and cleared before the items are disposed, so
            // observers see them removed first.
            var viewModels = _activeConnectionViewModels.ToArray( );
            _activeConnectionViewModels.Clear( );
            DisposeHelper.DisposeMany(viewModels);

            base.OnDispose( );
        }

        /// <summary>
        /// getAsyncSelectionHandler picks one of the main window's async methods, and the window is
        /// looked up only when the item is selected. The Boolean result decides whether this item
        /// is recorded as selected. For example, selecting "sites" calls ShowMySitesAsync; if that
        /// returns false, _selectedMenuItemViewModel keeps its previous value.
        /// </summary>
        private async void CreateMenuItemViewModel(
            String name, 
            String captionStringId, 
            Uri iconUri,
            Uri iconUriSelected,
            Boolean selected, 
            Func<MainWindowViewModel, Func<Task<Boolean>>> getAsyncSelectionHandler)
        {
            var menuItemViewModel = GetViewModelFactory<NavigationPaneMenuItemViewModel>().CreateViewModel(vm =>
            {
                vm.Setup(
                    name,
                    captionStringId,
                        iconUri,
                            iconUriSelected,
                    onSelected: async ( ) =>
                    {
                        var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( );
                        if (await getAsyncSelectionHandler(mainWindowViewModel)( ))
                        {
                            _selectedMenuItemViewModel = vm;
                        }
                    });
            });

            // The item is added to the collection before the optional SelectAsync call.
            _menuItemViewModels.Add(menuItemViewModel);

            if (selected)
            {
                await menuItemViewModel.SelectAsync( );
            }
        }

        private NavigationPaneActiveConnectionViewModel CreateActiveConnectionViewModel(IDevice device, DateTime timestamp)
        {
            // The device becomes the view model's model, which the handlers below match by
            // reference. The timestamp is what the list is sorted by.
            return GetViewModelFactory<NavigationPaneActiveConnectionViewModel>( ).CreateViewModel(device, connectionViewModel =>
            {
                connectionViewModel.Setup(
                    timestamp,
                    onSelected: ( ) => OnActiveConnectionClicked(device));
            });
        }

        private async Task OnActiveConnectionClicked(IDevice device)
        {
            var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( );

            // The workspace is cleared before navigating by the device's site and id, and
            // afterwards the "sites" item is marked as selected.
            await mainWindowViewModel.ClearWorkspaceAreaViewModelsAsync( );
            await mainWindowViewModel.NavigateToDeviceAsync(device.SiteId, device.Id);

            MenuItemViewModels.FirstOrDefault(x => x.Name == "sites").IsSelected = true;
        }

        private void HandleDeviceConnected(Object sender, DeviceEventArgs e)
        {
            InvokeOnUIThread(( ) =>
            {
                // Devices connected as adapters get no entry in the list.
                if (e.Device.IsConnectedAsAdapter)
                {
                    return;
                }

                // IDevice is an interface, so == compares references here. A reconnecting device
                // has its old entry disposed and replaced, which keeps each device listed at most
                // once.
                var existingConnectionViewModel = _activeConnectionViewModels.FirstOrDefault(vm => vm.Model == e.Device);
                if (existingConnectionViewModel != null)
                {
                    _activeConnectionViewModels.Remove(existingConnectionViewModel);
                    existingConnectionViewModel.Dispose( );
                }

                var connectionViewModel = CreateActiveConnectionViewModel(e.Device, DateTime.UtcNow);
                _activeConnectionViewModels.Add(connectionViewModel);
                
                // Sorting newest first means trimming from the end drops the oldest entries. For
                // example, with a maximum of 3 and 3 entries listed, a new connection makes 4;
                // after sorting, the oldest is last and is disposed and removed, leaving 3.
                _activeConnectionViewModels.SortBy(vm => vm.LastConnectionTimestamp, descending: true);

                while (_activeConnectionViewModels.Count > SettingsRoot<ApplicationSettings>._.MaxRecentConnectionCount)
                {
                    _activeConnectionViewModels.Last( ).Dispose( );
                    _activeConnectionViewModels.RemoveLast( );
                }
                
                // Wait() blocks the UI thread until the connect item's inactivation finishes, and
                // only then is "sites" selected.
                MenuItemViewModels.FirstOrDefault( x => x.Name.Equals( "connect" ) ).InactivateAsync( ).Wait( );
                MenuItemViewModels.FirstOrDefault( x => x.Name.Equals( "sites" ) ).IsSelected = true;
            });
        }

        private void HandleDeviceDisconnected(Object sender, DeviceEventArgs e)
        {
            InvokeOnUIThread(( ) =>
            {
                // A disconnected device keeps its entry, and only the entry is refreshed. Devices
                // without an entry are skipped by the null-conditional call. The connect item is
                // then reactivated.
                var connectionViewModel = _activeConnectionViewModels.FirstOrDefault(vm => vm.Model == e.Device);

                connectionViewModel?.Refresh();

                MenuItemViewModels.FirstOrDefault( x => x.Name.Equals( "connect" ) ).ActivateAsync( ).Wait( );
            });
        }

        private void HandleDeviceDeleted(Object sender, DeviceEventArgs e)
        {
            InvokeOnUIThread(( ) =>
            {
                // Unlike a disconnect, a deletion removes and disposes the device's entry. A
                // device that was never listed is ignored.
                var connectionViewModel = _activeConnectionViewModels.FirstOrDefault(vm => vm.Model == e.Device);
                if (connectionViewModel == null)
                {
                    return;
                }

                _activeConnectionViewModels.Remove(connectionViewModel);
                connectionViewModel.Dispose( );
            });
        }

        [Import(required: true)]
        private readonly IDeviceServices _deviceServices;

        private readonly ObservableCollection<NavigationPaneMenuItemViewModel> _menuItemViewModels = new ObservableCollection<NavigationPaneMenuItemViewModel>( );
        private readonly ObservableCollection<NavigationPaneActiveConnectionViewModel> _activeConnectionViewModels = new ObservableCollection<NavigationPaneActiveConnectionViewModel>( );

        /// <summary>
        /// Set from a menu item's onSelected callback, and only when its selection handler returns
        /// true.
        /// </summary>
        private NavigationPaneMenuItemViewModel _selectedMenuItemViewModel;
    }
}
