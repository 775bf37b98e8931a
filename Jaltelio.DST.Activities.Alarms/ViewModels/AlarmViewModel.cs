namespace Jaltelio.DST.Activities.Alarms.ViewModels
{
    using System;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Presentation.ViewModels;

    /// <summary>
    /// <see cref="IViewModel"/> that represents a single <see cref="IAlarm"/>.
    /// </summary>
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class AlarmViewModel : ViewModelBase<IAlarm>
    {
        /// <summary>
        /// Gets a title for the item.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title => Model.CurrentCode?.Title ?? "";

        /// <summary>
        /// Gets the help context.
        /// </summary>
        /// <value>
        /// The help context.
        /// </value>
        public string HelpContext => Model.Device.Product.Meta.Id;

        /// <summary>
        /// Gets a value indicating whether this instance is current.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive => Model.Device.CheckConnectionState(isDisconnectingAccepted: false) && Model.CurrentCode != null;

        /// <summary>
        /// Gets a value indicating whether this alarm is manually reset.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this alarm is manually reset; otherwise, <c>false</c>.
        /// </value>
        public bool IsManuallyReset => Model.IsManuallyReset;

        /// <inheritdoc/>
        protected override void OnSubscribeToModel()
        {
            // Base subscriptions run first; the handlers below all lead to the same property
            // refresh.
            base.OnSubscribeToModel();

            // IsActive reads the device connection state, so connect, disconnect and
            // exclusive-mode changes must also refresh it, not only code changes.
            Model.CurrentCodeChanged += HandleCurrentCodeChanged;
            Model.Device.Connected += HandleConnected;
            Model.Device.Disconnected += HandleDisconnected;
            Model.Device.ExclusiveModeChanged += HandleExclusiveModeChanged;
            Model.IsManuallyResetChanged += HandleManualReset;
        }

        /// <inheritdoc/>
        protected override void OnUnsubscribeFromModel()
        {
            // Detaches the same handlers in the same order as OnSubscribeToModel, then lets the
            // base unsubscribe last, the reverse of subscribing.
            Model.CurrentCodeChanged -= HandleCurrentCodeChanged;
            Model.Device.Connected -= HandleConnected;
            Model.Device.Disconnected -= HandleDisconnected;
            Model.Device.ExclusiveModeChanged -= HandleExclusiveModeChanged;
            Model.IsManuallyResetChanged -= HandleManualReset;
            base.OnUnsubscribeFromModel();
        }

        private void HandleCurrentCodeChanged(object sender, EventArgs e) => NotifyPropertiesAndCommands();

        private void HandleConnected(object sender, EventArgs e) => NotifyPropertiesAndCommands();

        private void HandleDisconnected(object sender, EventArgs e) => NotifyPropertiesAndCommands();

        private void HandleExclusiveModeChanged(object sender, EventArgs e) => NotifyPropertiesAndCommands();

        private void HandleManualReset(object sender, EventArgs e) => NotifyPropertiesAndCommands();

        /// <summary>
        /// Title, IsActive and IsManuallyReset are all computed from model state, so every event
        /// re-raises all three. A property added here that reads model state must also be listed.
        /// </summary>
        private void NotifyPropertiesAndCommands()
        {
            NotifyPropertyChanged(nameof(Title));
            NotifyPropertyChanged(nameof(IsActive));
            NotifyPropertyChanged(nameof(IsManuallyReset));
        }
    }
}
