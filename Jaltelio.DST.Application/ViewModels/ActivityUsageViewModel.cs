/*
 * Backs a button that opens one activity usage for a device. It exposes the title, caption, icon,
 * size and alerts, and runs OpenCommand through the enclosing device workspace area. OnCreated
 * reads Device, so Setup has to have assigned it by then. The device's connect, disconnect and
 * exclusive-mode events re-query every command on the UI thread, which re-runs CanOpen. Disposal
 * detaches those handlers. The Tooltip getter also decides ShowTooltip and IsEnabled for one
 * special case.
 */
namespace Jaltelio.DST.Application.ViewModels
{
    using Jaltelio.DST.Commands;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Activities;
    using Jaltelio.DST.Framework.UI.ViewModels;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Presentation.ViewModels;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    [Export(ComponentLifeStyle.Transient)]
    public class ActivityUsageViewModel : ViewModelBase<ActivityUsage>
    {
        private bool _isEnabled;

        public ActivityUsageViewModel()
        {
            // CanOpen decides availability, and it is re-evaluated whenever a device event handler
            // calls Commands.NotifyAll.
            this.OpenCommand = this.Commands.CreateAsyncCommand("open", this.OnOpenAsync, this.CanOpen);
        }

        public string ActivityTitle
        {
            get
            {
                return this.Strings.Get(this.Model.ActivityDefinition.TitleStringId);
            }
        }

        public string UsageCaption
        {
            get
            {
                return this.Model.Caption;
            }
        }

        public string? Tooltip
        {
            get
            {
                // Reading Tooltip sets ShowTooltip and IsEnabled. For the usage with this
                // automation token on a device connected as an adapter, the button is disabled and
                // the localized hint is returned. Every other case enables it with an empty
                // tooltip. IsEnabled is therefore set only when Tooltip is read.
                if (Device.IsConnectedAsAdapter && Model.AutomationToken == "pcm_001_change_firmware")
                {
                    ShowTooltip = true;
                    IsEnabled = false;
                    return Strings.Get("ConnectDirectlyToPCM");
                }
                else
                {
                    ShowTooltip = false;
                    IsEnabled = true;
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property with no change notification, and it is written only by the
        /// Tooltip getter.
        /// </summary>
        public bool ShowTooltip { get; set; }

        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            private set
            {
                // PropertyChanged is raised on every assignment, including repeated equal values,
                // and each Tooltip read assigns it.
                this._isEnabled = value;
                this.OnPropertyChanged(nameof(this.IsEnabled));
            }
        }

        public double? ButtonWidth
        {
            get
            {
                return this.Model.ButtonWidth;
            }
        }

        public double? ButtonHeight
        {
            get
            {
                return this.Model.ButtonHeight;
            }
        }

        public AlertsViewModel? AlertsViewModel { get; private set; }

        /// <summary>
        /// This property is not set until Setup runs, and OnCreated, CanOpen and OnDispose all
        /// dereference it.
        /// </summary>
        public IDevice Device { get; private set; } = null!;

        public Uri? IconImageUri
        {
            get
            {
                return this.Model.ActivityDefinition.IconImageUri;
            }
        }

        public ICommand OpenCommand { get; }

        public void Setup(IDevice device)
        {
            this.Device = device;

            this.Device.Connected += this.HandleDeviceConnected;
            this.Device.Disconnected += this.HandleDeviceDisconnected;
            this.Device.ExclusiveModeChanged += this.HandleExclusiveModeChanged;
        }

        protected override void OnCreated()
        {
            base.OnCreated();

            // The alerts are bound to this usage's device and limited to the alerts the usage
            // enables.
            this.AlertsViewModel = this.GetViewModelFactory<AlertsViewModel>().CreateViewModel(this.Device);
            this.AlertsViewModel.EnabledAlerts = this.Model.EnabledAlerts;
        }

        protected override void OnDispose()
        {
            this.Device.Connected -= this.HandleDeviceConnected;
            this.Device.Disconnected -= this.HandleDeviceDisconnected;
            this.Device.ExclusiveModeChanged -= this.HandleExclusiveModeChanged;

            base.OnDispose();
        }

        /// <summary>
        /// All three device handlers do the same work: they re-query every command so that
        /// OpenCommand reflects the new connection or exclusive-mode state.
        /// </summary>
        private void HandleDeviceConnected(object? sender, EventArgs e)
        {
            this.InvokeOnUIThread(() =>
            {
                // Re-evaluate commands.
                this.Commands.NotifyAll();
            });
        }

        private void HandleDeviceDisconnected(object? sender, EventArgs e)
        {
            this.InvokeOnUIThread(() =>
            {
                // Re-evaluate commands.
                this.Commands.NotifyAll();
            });
        }

        private void HandleExclusiveModeChanged(object? sender, EventArgs e)
        {
            this.InvokeOnUIThread(() =>
            {
                // Re-evaluate commands.
                this.Commands.NotifyAll();
            });
        }

        private async Task OnOpenAsync()
        {
            var deviceViewModel = this.FindAncestorViewModelOfType<DeviceWorkspaceAreaViewModel>();
            // The usage is handed to the enclosing device workspace area, which performs the
            // opening.
            await deviceViewModel.OpenActivityAsync(this.Model);
        }

        private bool CanOpen()
        {
            if (!this.Model.RequiresConnection)
            {
                // A usage that needs no connection can always be opened, whatever the device
                // state.
                return true;
            }

            if (this.Model.UseAdapter)
            {
                // With UseAdapter, only the adapter device's connection counts. A missing adapter
                // makes the null-conditional yield null, which ?? turns into false, so the button
                // is unavailable.
                return this.Device.AdapterDevice?.CheckConnectionState(false, false, false) ?? false;
            }
            else
            {
                // Without an adapter, the device's own connection state decides, checked with the
                // same three false arguments.
                return this.Device.CheckConnectionState(false, false, false);
            }
        }
    }
}
