/*
 * Row view model for one device in the navigation pane's connection list, exposing the device's
 * name, product title and connection state from its model. Setup stores the last connection time
 * and a selection callback. SelectCommand and the automation command both route through
 * SelectAsync to that callback. While subscribed, rename and product-change events refresh only
 * the affected property, and Refresh re-raises all of them.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class NavigationPaneActiveConnectionViewModel : ViewModelBase<IDevice>
    {
        private Func<Task> onSelected;

        public NavigationPaneActiveConnectionViewModel()
        {
            SelectCommand = Commands.CreateAsyncCommand("select", SelectAsync);
        }

        public ICommand SelectCommand { get; }

        public Uri ConnectedIcon => ResourceUris.ConnectedLight;

        public Uri DisconnectedIcon => ResourceUris.DisconnectedGray;

        public bool IsConnected => Model.IsConnected;

        public string DeviceName => Model.Name;

        public string ProductTitle => Model.Product.Meta.Title;

        public DateTime LastConnectionTimestamp { get; private set; }

        /// <summary>
        /// Call before selecting: SelectAsync invokes onSelected directly, so selecting before
        /// Setup throws a null reference.
        /// </summary>
        public void Setup(DateTime lastConnectionTimestamp, Func<Task> onSelected)
        {
            LastConnectionTimestamp = lastConnectionTimestamp;
            this.onSelected = onSelected;
        }

        public async Task SelectAsync()
        {
            await onSelected();
        }

        public void Refresh()
        {
            NotifyAllPropertiesChanged();
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            // The handlers attached here are removed in OnUnsubscribeFromModel, so the row stops
            // reacting once it is detached from the device.
            Model.Renamed += HandleDeviceRenamed;
            Model.ProductChanged += HandleProductChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.Renamed -= HandleDeviceRenamed;
            Model.ProductChanged -= HandleProductChanged;
            // Base unsubscription runs last, the reverse of subscription, where the base runs
            // first.
            base.OnUnsubscribeFromModel();
        }

        private void HandleDeviceRenamed(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(DeviceName));
        }

        private void HandleProductChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(ProductTitle));
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return "connections";
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);
            // The command name carries the device id, e.g. "select.42", so each row registers its
            // own automation command.
            context.WithCommand($"select.{Model.Id}", async () => await SelectAsync());
        }
    }
}
