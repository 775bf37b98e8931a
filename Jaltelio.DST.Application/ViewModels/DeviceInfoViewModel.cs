/*
 * Presents one device: it wraps an IDevice model and exposes its caption, serial number, product
 * title, connection and running flags, and up to three in-place activity view models (on-off,
 * auto-off, adaptive-level) built from activity usages found in the product's layouts. OnCreated
 * builds the alerts view model, reads device state and starts a firmware upgrade availability
 * check without waiting for it. OnReadyAsync then sets up the activities for non-adapter devices
 * and schedules a state re-read. A ProductChanged event disposes and rebuilds all three activities
 * on the UI thread, and Refresh re-reads state and re-raises every property and command
 * notification through the dispatcher.
 */
using Autofac;
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Activities.OnOff.ViewModels;
using Jaltelio.DST.Commands;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.UI.ViewModels;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;


namespace Jaltelio.DST.Application.ViewModels
{
	[Export(ComponentLifeStyle.Transient)]
	public class DeviceInfoViewModel : ViewModelBase<IDevice>
	{
		#region Fields
		private bool _isConnected;
		private bool _isRunning;
		private OnOffActivityViewModel _onOffActivityViewModel;
		private AdaptiveLevelActivityViewModel _adaptiveLevelActivityViewModel;
		private AutoOffActivityViewModel _autoOffActivityViewModel;

		/// <summary>
		/// These imported fields are not used by the constructor; they are first used from
		/// OnCreated on.
		/// </summary>
		[Import] private readonly IDeviceServices _deviceServices;
		[Import] private readonly IActivityServices _activityServices;
		[Import] private readonly Scheduling.ISchedulingServices _schedulingServices;
		[Import] readonly ActivityUsageFactory _activityUsageFactory;
		#endregion

		public DeviceInfoViewModel()
		{
			OpenCommand = Commands.CreateAsyncCommand("open", OnOpenAsync);
		}

		#region Properties
		/// <summary>
		/// The caption is empty when the name equals the serial number; for example, a name of
		/// "A12" with serial "A12" gives "", so the caption never just repeats SerialNumber.
		/// </summary>
		public string Caption => Model.Name == Model.SerialNumber ? string.Empty : Model.Name;
		public string SerialNumber => Model.SerialNumber;
		/// <summary>
		/// A null Model or null Meta gives a null title; Product itself is not null-checked.
		/// </summary>
		public string ProductTitle => Model?.Product.Meta?.Title;

		public bool IsAdapter => Model.IsAdapter;

		public AlertsViewModel AlertsViewModel { get; private set; }
		public OnOffActivityViewModel OnOffActivityViewModel
		{
			get => _onOffActivityViewModel;
			set => SetPropertyBackingField(ref _onOffActivityViewModel, value);
		}
		public AutoOffActivityViewModel AutoOffActivityViewModel
		{
			get => _autoOffActivityViewModel;
			set => SetPropertyBackingField(ref _autoOffActivityViewModel, value);
		}
		public AdaptiveLevelActivityViewModel AdaptiveLevelActivityViewModel
		{
			get => _adaptiveLevelActivityViewModel;
			set => SetPropertyBackingField(ref _adaptiveLevelActivityViewModel, value);
		}

		public bool IsRunning
		{
			get => _isRunning;
			set => SetPropertyBackingField(ref _isRunning, value);
		}
		public bool IsConnected
		{
			get => _isConnected;
			set => SetPropertyBackingField(ref _isConnected, value);
		}

		public ICommand OpenCommand { get; }
		#endregion

		#region Methods
		/// <summary>
		/// When DispatcherServices is null, the whole refresh, including the state re-read, is
		/// skipped.
		/// </summary>
		public void Refresh()
		{
			DispatcherServices?.InvokeAsync(() =>
			{
				UpdateDeviceStates();

				NotifyAllPropertiesChanged();
				Commands.NotifyAll();
			});
		}

		protected override void OnCreated()
		{
			base.OnCreated();

			AlertsViewModel = GetViewModelFactory<AlertsViewModel>().CreateViewModel(Model);
			// A one-element array, whose single entry is the default value of Alert.
			AlertsViewModel.EnabledAlerts = new Alert[1];
			UpdateDeviceStates();
			// The task is discarded, so OnCreated returns before the availability check finishes.
			_ = Task.Run(() => UpdatePackageAvailabilityAsync());
		}

		protected override async Task OnReadyAsync()
		{
			await base.OnReadyAsync();

			NotifyPropertyChanged(nameof(ProductTitle));

			// Adapters get no activity view models, and their activity properties stay null.
			if (IsAdapter == false)
			{
				// Each check finds the first layout whose root container has the usage, and the
				// matching setup method repeats the same search.
				if (Model.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage("on-off")).WhereNotNull().FirstOrDefault() != null)
				{
					await SetupOnOffActivityAsync();
				}

				if (Model.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage("auto-off")).WhereNotNull().FirstOrDefault() != null)
				{
					await SetupAutoOffActivityAsync();
				}

				if (Model.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage("adaptive-level")).WhereNotNull().FirstOrDefault() != null)
				{
					await SetupAdaptiveLevelActivityAsync();
				}
			}

			UpdateDeviceStates();
			// Runs UpdateDeviceStates once more after one second, passing IsDisposed to the
			// scheduler as a condition tied to disposal.
			_schedulingServices.Schedule(TimeSpan.FromSeconds(1),
				Scheduling.SchedulationMode.ExecuteOnceAsync,
				UpdateDeviceStates, () => IsDisposed);
		}

		/// <summary>
		/// Builds an in-place auto-off usage from the first matching layout usage's parameters and
		/// the registered definition, then sets up its view model against this device and activates
		/// it.
		/// </summary>
		private async Task SetupAutoOffActivityAsync()
		{
			var usage = Model.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage("auto-off")).WhereNotNull().FirstOrDefault();

			if (usage != null)
			{
				var activityDefinition = _activityServices.GetActivityDefinition("auto-off");
				var activityUsageContract = new ActivityUsageContract
				{
					ActivityId = "auto-off",
					Mode = ActivityMode.InPlace,
					Parameters = usage.Parameters
				};

				var activityUsage = _activityUsageFactory.Create();
				activityUsage.Load(activityUsageContract, activityDefinition);

				var viewModel = GetViewModelFactory<AutoOffActivityViewModel>().CreateViewModel(activityUsage);
				// The embedded activity is shown without its buttons.
				viewModel.IsButtonsAvailable = false;
				await viewModel.SetupAsync(Model);
				await viewModel.ActivateAsync();
				// The property is assigned only after setup and activation finish, so its change
				// notification carries a ready view model.
				AutoOffActivityViewModel = viewModel;
			}
		}

		/// <summary>
		/// Same sequence as the auto-off setup, using the "on-off" activity.
		/// </summary>
		private async Task SetupOnOffActivityAsync()
		{
			var usage = Model.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage("on-off")).WhereNotNull().FirstOrDefault();

			if (usage != null)
			{
				var activityDefinition = _activityServices.GetActivityDefinition("on-off");
				var activityUsageContract = new ActivityUsageContract
				{
					ActivityId = "on-off",
					Mode = ActivityMode.InPlace,
					Parameters = usage.Parameters
				};

				var activityUsage = _activityUsageFactory.Create();				
				activityUsage.Load(activityUsageContract, activityDefinition);

				var viewModel = GetViewModelFactory<OnOffActivityViewModel>().CreateViewModel(activityUsage);
				viewModel.IsButtonsAvailable = false;
				await viewModel.SetupAsync(Model);
				await viewModel.ActivateAsync();
				OnOffActivityViewModel = viewModel;
			}
		}

		/// <summary>
		/// Same sequence as the auto-off setup, using the "adaptive-level" activity.
		/// </summary>
		private async Task SetupAdaptiveLevelActivityAsync()
		{
			var usage = Model.Product.Layouts.Select(l => l.RootContainer?.FindActivityUsage("adaptive-level")).WhereNotNull().FirstOrDefault();

			if (usage != null)
			{
				var activityDefinition = _activityServices.GetActivityDefinition("adaptive-level");
				var activityUsageContract = new ActivityUsageContract
				{
					ActivityId = "adaptive-level",
					Mode = ActivityMode.InPlace,
					Parameters = usage.Parameters
				};

				var activityUsage = _activityUsageFactory.Create();
				activityUsage.Load(activityUsageContract, activityDefinition);

				var viewModel = GetViewModelFactory<AdaptiveLevelActivityViewModel>().CreateViewModel(activityUsage);
				viewModel.IsButtonsAvailable = false;
				await viewModel.SetupAsync(Model);
				await viewModel.ActivateAsync();
				AdaptiveLevelActivityViewModel = viewModel;
			}
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();

			Model.ProductChanged += HandleProductChanged;
		}

		private void HandleProductChanged(object sender, EventArgs e)
		{
			// Each activity is disposed, cleared and rebuilt in turn. If the new product has no
			// matching usage, that property stays null.
			InvokeOnUIThread(async () =>
			{
				OnOffActivityViewModel?.Dispose();
				OnOffActivityViewModel = null;
				await SetupOnOffActivityAsync();
				AutoOffActivityViewModel?.Dispose();
				AutoOffActivityViewModel = null;
				await SetupAutoOffActivityAsync();
				AdaptiveLevelActivityViewModel?.Dispose();
				AdaptiveLevelActivityViewModel = null;
				await SetupAdaptiveLevelActivityAsync();

				Commands.NotifyAll();
				NotifyAllPropertiesChanged();
			});
		}

		protected override void OnUnsubscribeFromModel()
		{
			base.OnUnsubscribeFromModel();

			Model.ProductChanged -= HandleProductChanged;
		}

		private void UpdateDeviceStates()
		{
			// The return value is ignored; when no existing device is found, device is null and
			// both flags become false.
			_deviceServices.TryGetExistingDevice(out var device, Model.Id);
			IsConnected = device?.IsConnected ?? false;
			IsRunning = device?.IsRunning ?? false;
		}

		private async Task UpdatePackageAvailabilityAsync()
		{
			// The check runs only for a device that services already hold.
			_deviceServices.TryGetExistingDevice(out var device, Model.Id);
			if (device != null)
			{
				await device.PerformFirmwareUpgradeAvailabilityAsync();
			}
		}

		private async Task OnOpenAsync()
		{
			// Opening is handed to the nearest ancestor SiteWorkspaceAreaViewModel, which receives
			// this device model.
			await this.FindAncestorViewModelOfType<SiteWorkspaceAreaViewModel>().OpenDeviceAsync(Model);
		}
		#endregion

		#region Nested classes
		/// <summary>
		/// Exported factory that supplies a new ActivityUsage for each Create call made by the
		/// setup methods.
		/// </summary>
		[Export]
		class ActivityUsageFactory : FactoryModel.Composition.CompositionFactory<ActivityUsage>
		{
		}
		#endregion
	}
}
