/*
 * Shows one site's devices in two collections, regular devices and adapters, both filtered from
 * the same _devices list, and handles the site itself (rename, remove) and its devices (create,
 * open, remove all). Activation reloads _devices from the device service, and the DeviceCreated
 * and DeviceDeleted events patch it. Each change sorts the list by name, resynchronizes both
 * collections and refreshes every item. Device workspaces are cached per device id and pushed onto
 * the workspace stack. Removing the site first removes all its devices, which may include
 * confirming disconnection, then deletes the site and pops this page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Application.ViewModels
{
	[Export]
	public class SiteWorkspaceAreaViewModel : WorkspaceAreaViewModel<ISite>
	{
		#region Fields

		[Import(required: true)]
		private readonly ISiteServices _siteServices;
		[Import(required: true)]
		private readonly IDeviceServices _deviceServices;

		/// <summary>
		/// Single source for both collections; a device's IsAdapter flag decides which one it
		/// appears in.
		/// </summary>
		private readonly List<IDevice> _devices = new List<IDevice>();
		/// <summary>
		/// Opened device workspaces keyed by device id; entries are only added, so a reopened
		/// device reuses its view model.
		/// </summary>
		private readonly Dictionary<string, DeviceWorkspaceAreaViewModel> _deviceViewModelsById = new Dictionary<string, DeviceWorkspaceAreaViewModel>();

		private ISynchronizableViewModelCollection<DeviceInfoViewModel> _deviceInfoViewModels;
		private ISynchronizableViewModelCollection<DeviceInfoViewModel> _adapterDeviceInfoViewModels;

		#endregion

		#region Constructors

		#endregion

		#region Properties

		public override string Caption
		{
			get { return Model.DisplayName; }
		}

		public IEnumerable<DeviceInfoViewModel> DeviceInfoViewModels
		{
			get { return _deviceInfoViewModels; }
		}

		public IEnumerable<DeviceInfoViewModel> AdapterDeviceInfoViewModels
		{
			get { return _adapterDeviceInfoViewModels; }
		}

		#endregion

		#region Methods

		[Initialize]
		private void Initialize()
		{
			_deviceServices.DeviceCreated += HandleDeviceCreated;
			_deviceServices.DeviceDeleted += HandleDeviceDeleted;

			_deviceInfoViewModels = GetSynchronizableViewModelCollectionFactory<DeviceInfoViewModel>()
				.CreateCollection(
					fetchingCollectionAsync: async () =>
					{
						// Both delegates filter the live list, so a device with IsAdapter true
						// appears only in the adapter collection.
						return _devices.Where(d => !d.IsAdapter).AsEnumerable();
					});
			_adapterDeviceInfoViewModels = GetSynchronizableViewModelCollectionFactory<DeviceInfoViewModel>()
				.CreateCollection(
					fetchingCollectionAsync: async () =>
					{
						return _devices.Where(d => d.IsAdapter).AsEnumerable();
					});
		}

		/// <summary>
		/// Detaches the device handlers attached in Initialize.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			_deviceServices.DeviceCreated -= HandleDeviceCreated;
			_deviceServices.DeviceDeleted -= HandleDeviceDeleted;
		}

		protected override async Task<string> GetAutomationContextPathAsync()
		{
			// The site id makes each site page's context distinct, e.g. id "42" gives
			// "site-page.42".
			return "site-page." + Model.Id;
		}

		protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
		{
			await base.OnSetupAutomationContextAsync(context);

			context.WithCommand<string>("open-device", async (string deviceId) => await OpenDeviceAsync(deviceId));
			context.WithCommand("remove-site", async () => await OnRemoveSiteAsync());
			context.WithCommand("rename-site", async () => await OnRenameSiteAsync());
		}

		internal async Task<DeviceWorkspaceAreaViewModel> OpenDeviceAsync(string deviceId)
		{
			// Asks the service for the device within this site, not _devices, so it works for
			// devices not yet loaded.
			var device = await _deviceServices.GetDeviceAsync(Model.Id, deviceId);
			return await OpenDeviceAsync(device);
		}

		internal async Task<DeviceWorkspaceAreaViewModel> OpenDeviceAsync(IDevice device)
		{
			if (!_deviceViewModelsById.TryGetValue(device.Id, out var deviceViewModel))
			{
				deviceViewModel = GetViewModelFactory<DeviceWorkspaceAreaViewModel>().CreateViewModel(device);
				_deviceViewModelsById.Add(device.Id, deviceViewModel);
			}

			await WorkspaceAreaViewModelManager.PushWorkspaceAreaViewModelAsync(deviceViewModel);

			return deviceViewModel;
		}

		protected override async Task OnActivatedAsync()
		{
			await base.OnActivatedAsync();

			// Cleared before fetching so a failed fetch doesn't leave the previous site state in
			// place.
			_devices.Clear();

			IEnumerable<IDevice> devices = null;

			try
			{
				devices = await _deviceServices.GetDevicesAsync(Model.Id);
				_devices.AddRange(devices);
			}
			catch (FileNotFoundException ex)
			{
				// When the fetch itself threw, devices is still null and the fetch is retried
				// once; a second failure escapes the catch, though the finally block still
				// refreshes.
				if (devices == null)
				{
					// Attempt to fetch the devices list again.
					devices = await _deviceServices.GetDevicesAsync(Model.Id);
					_devices.AddRange(devices);
				}

				// Show a message
				InvokeOnUIThread(() => DialogServices.ShowOkMessageBoxAsync("Device removed", ex.Message, MessageBoxIcon.Error));
			}
			finally
			{
				// Runs on success and failure alike, so the collections always match whatever
				// _devices now holds, even an empty list.
				await RefreshDeviceInfoViewModelsAsync();
			}
		}

		protected override async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
		{
			await base.OnConfigureMenuAsync(menuBuilder);

			// "remove-all-products" gets a predicate that is true only while _devices has entries.
			menuBuilder.AddSeparator()
				.AddCaption("Site")
				.AddSelectable("create-product", ResourceUris.AddImage, "CreateDevice", OnCreateDeviceAsync)
				.AddSelectable("rename", ResourceUris.RenameImage, "RenameSite", OnRenameSiteAsync)
				.AddSelectable("remove", ResourceUris.RemoveImage, "RemoveSite", OnRemoveSiteAsync)
				.AddSelectable("remove-all-products", ResourceUris.RemoveImage, "RemoveAllProducts", OnRemoveAllDevicesAsync, () => _devices.Any());

			if (SettingsRoot<ApplicationSettings>._.IsDeveloperModeEnabled)
			{
				menuBuilder.AddSeparator()
					.AddCaption("Developer")
					.AddSelectable("print-to-console", ResourceUris.ConsoleImage, "PrintToConsole", OnPrintToConsole)
					.AddSelectable("open-in-file-explorer", ResourceUris.FolderImage, "OpenInFileExplorer", OnOpenInFileExplorer);
			}
		}

		/// <summary>
		/// Returns false only when the user declines disconnecting, in which case nothing is
		/// deleted. Devices connected as adapters are left out of the warning and the disconnect
		/// but are still deleted. Example: two devices with one connected gives a one-line list,
		/// and Yes disconnects it, then deletes both.
		/// </summary>
		private async Task<bool> RemoveAllDevicesAsync()
		{
			var connectedDevices = _devices
				.Where(d => d.IsConnected)
				.Where(d => !d.IsConnectedAsAdapter)
				.ToArray();

			if (connectedDevices.Any())
			{
				var message = Strings.Get("TheFollowingDevicesAreStillConnected") + "\n\n";

				foreach (var device in connectedDevices)
				{
					// Each line reads "* name (product title)".
					message += "* " + device.Name + " (" + device.Product.Meta.Title + ")\n";
				}

				message += "\n" + Strings.Get("TheseDevicesWillBeDisconnected");
				message += "\n\n" + Strings.Get("DoYouWishToContinue");

				var result = await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("ActiveConnections"), message, MessageBoxIcon.Warning);

				if (!result)
				{
					return false;
				}

				foreach (var device in connectedDevices)
				{
					await device.DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);
				}
			}

			// Iterates a snapshot because HandleDeviceDeleted removes from _devices, and changing
			// a List during foreach throws.
			foreach (var device in _devices.ToArray())
			{
				await _deviceServices.DeleteDeviceAsync(Model.Id, device.Id);
			}

			_devices.Clear();
			await _deviceInfoViewModels.SynchronizeAsync();
			return true;
		}

		private async Task OnRenameSiteAsync()
		{
			using (var dialogViewModel = GetViewModelFactory<RenameDialogViewModel>().CreateViewModel())
			{
				dialogViewModel.Name = Model.Name;
				// Every other site's name, default included, so keeping the current name passes
				// the duplicate check; the match is by reference against Model.
				var allNamesExceptCurrent = _siteServices.GetSites(includeDefault: true).Where(s => s != Model).Select(i => i.Name).ToArray();
				dialogViewModel.Setup("RenameSite", "ThisNameAlreadyExist", allNamesExceptCurrent);
				var dialogResult = await DialogServices.ShowDialogAsync(dialogViewModel);

				if (!dialogResult)
				{
					return;
				}

				// The model is renamed before it is persisted, and Caption is notified afterwards
				// so the page title updates.
				Model.Name = dialogViewModel.Name;

				await _siteServices.UpdateSiteAsync(Model);
				NotifyPropertyChanged(nameof(Caption));
			}
		}

		private async Task OnRemoveSiteAsync()
		{
			var dialogResult = await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("RemoveSite"), Strings.Format("RemoveSiteConfirmationQuestion", Model.Name), MessageBoxIcon.Question);

			// DialogResult.No or DialogResult.Cancel
			if (!dialogResult)
			{
				return;
			}

			// The site is deleted only after its devices are gone; declining disconnection keeps
			// both.
			if (!await RemoveAllDevicesAsync())
			{
				return;
			}

			await _siteServices.DeleteSiteAsync(Model.Id);
			// Forces this now-deleted site's page off the workspace stack.
			await WorkspaceAreaViewModelManager.PopWorkspaceAreaViewModelAsync(force: true);
		}

		private async Task OnRemoveAllDevicesAsync()
		{
			await RemoveAllDevicesAsync();
		}

		private async Task OnCreateDeviceAsync()
		{
			using (var dialogViewModel = GetViewModelFactory<CreateDeviceDialogViewModel>().CreateViewModel())
			{
				// Only this site's device names are passed for the duplicate check.
				dialogViewModel.ExistingDeviceNames = _devices.Select(i => i.Name).ToArray();

				var dialogResult = await DialogServices.ShowDialogAsync(dialogViewModel);

				if (!dialogResult)
				{
					return;
				}

				// The new device is permanent and non-anonymous, with no serial number or
				// connection. It appears in the list through HandleDeviceCreated, not here.
				await _deviceServices.CreateDeviceAsync(Model.Id, dialogViewModel.DeviceName.Trim(), serialNumber: null, connection: null, isAnonymous: false, product: dialogViewModel.SelectedProduct, isPermanent: true);
			}
		}

		private void OnPrintToConsole()
		{
			// Serializes the model's contract and writes it to the debug log.
			var json = JsonHelper.ToJson(Model.ToContract(), true);

			this.LogDebug(json);
		}

		private void OnOpenInFileExplorer()
		{
			_siteServices.OpenSiteFolderInFileExplorer(Model);
		}

		private async Task RefreshDeviceInfoViewModelsAsync()
		{
			// One sort orders both filtered collections.
			_devices.Sort(s => s.Name);
			await _deviceInfoViewModels.SynchronizeAsync();
			await _adapterDeviceInfoViewModels.SynchronizeAsync();

			// Each item is refreshed so existing entries also pick up changed device state, not
			// only added or removed ones.
			foreach (var deviceInfoViewModel in _deviceInfoViewModels)
			{
				deviceInfoViewModel.Refresh();
			}
			foreach (var deviceInfoViewModel in _adapterDeviceInfoViewModels)
			{
				deviceInfoViewModel.Refresh();
			}
		}

		private async void HandleDeviceCreated(object sender, DeviceEventArgs e)
		{
			// The event fires for devices of any site; those of other sites are ignored.
			if (e.Device.SiteId != Model.Id)
			{
				return;
			}

			_devices.Add(e.Device);
			await RefreshDeviceInfoViewModelsAsync();
		}

		private async void HandleDeviceDeleted(object sender, DeviceEventArgs e)
		{
			// No site check: a device from another site is not in the list, so Remove changes
			// nothing, but the refresh still runs.
			_devices.Remove(e.Device);
			await RefreshDeviceInfoViewModelsAsync();
		}

		#endregion
	}
}
