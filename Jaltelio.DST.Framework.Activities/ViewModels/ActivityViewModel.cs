namespace Jaltelio.DST.Framework.Activities.ViewModels
{
    using System;
    using System.Threading.Tasks;

    using Jaltelio.DST.Presentation.ViewModels;
    using Jaltelio.DST.Presentation.ViewModels.Forms;

    /// <summary>
    /// Base view model for activities: shows one <see cref="ActivityUsage"/> of a device in place, on a page or in a dialog
    /// </summary>
    public abstract class ActivityViewModel : FormViewModelBase<ActivityUsage>
    {
        private bool isActive;
        /// <summary>
        /// Continuations run asynchronously, so code awaiting OnReadyAsync does not run inline
        /// inside SetupAsync when the result is set.
        /// </summary>
        private readonly TaskCompletionSource<bool> setupCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Raised when the activity asks its host to close it
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// Gets the device this works on
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets whether this is active
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            private set { this.SetPropertyBackingField(ref this.isActive, value); }
        }

        /// <summary>
        /// Gets whether the host shows its background panel behind this
        /// </summary>
        public virtual bool IsBackgroundPanelEnabled => true;

        /// <summary>
        /// Sets this up for the device with the parameters of the activity usage
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public async Task SetupAsync(IDevice device)
        {
            // Set before OnSetupAsync so that overrides can already use the device.
            this.Device = device;

            try
            {
                var parametersType = this.Model.ActivityDefinition.ParametersType;
                // Without stored parameters, a fresh instance of the parameters type is used; that
                // type needs a public parameterless constructor.
                var parameters = this.Model.Parameters != null
                    ? this.Model.Parameters.ToObject(parametersType)
                    : Activator.CreateInstance(parametersType);

                await this.OnSetupAsync(parameters);
            }
            catch (Exception e)
            {
                // The failure also reaches code waiting in OnReadyAsync, then is rethrown to the
                // caller.
                this.setupCompletionSource.TrySetException(e);
                throw;
            }

            // Device events are attached only after setup succeeded, so the On... device hooks
            // never run before OnSetupAsync has finished.
            this.Device.Connected += this.HandleDeviceConnected;
            this.Device.Disconnected += this.HandleDeviceDisconnected;
            this.Device.SessionOpened += this.HandleDeviceSessionOpened;
            this.Device.SessionClosed += this.HandleDeviceSessionClosed;
            // Try... keeps the first outcome if this completion source was already settled.
            this.setupCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Activates this
        /// </summary>
        /// <returns></returns>
        public async Task ActivateAsync()
        {
            // Set before the hook so that overrides see the new state.
            this.IsActive = true;

            await this.OnActivatedAsync();
        }

        /// <summary>
        /// Inactivates this
        /// </summary>
        /// <returns></returns>
        public async Task InactivateAsync()
        {
            this.IsActive = false;

            await this.OnInactivatedAsync();
        }

        /// <summary>
        /// Asks whether the user may leave this
        /// </summary>
        /// <returns>true when this may be left</returns>
        public Task<bool> TryLeaveAsync()
        {
            return this.OnTryLeaveAsync();
        }

        /// <summary>
        /// Asks whether the host may close this
        /// </summary>
        /// <returns>true when this may be closed</returns>
        public Task<bool> CanCloseAsync()
        {
            // Closing uses the same check as leaving.
            return this.OnTryLeaveAsync();
        }

        /// <summary>
        /// Adds the menu entries of this to the host's menu
        /// </summary>
        /// <param name="menuBuilder"></param>
        /// <returns></returns>
        public Task ConfigureMenuAsync(IMenuBuilder menuBuilder)
        {
            return this.OnConfigureMenuAsync(menuBuilder);
        }

        /// <summary>
        /// Called to initialize this with the deserialized parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected virtual async Task OnSetupAsync(object parameters)
        {
        }

        /// <summary>
        /// Becomes ready once set up: the activities' OnReadyAsync use what their OnSetupAsync read from the parameters
        /// </summary>
        /// <returns></returns>
        protected override async Task OnReadyAsync()
        {
            // Readiness waits for SetupAsync. If setup never runs, this never completes; if setup
            // failed, its exception is rethrown here.
            await this.setupCompletionSource.Task;
            await base.OnReadyAsync();
        }

        protected virtual async Task OnActivatedAsync()
        {
        }

        protected virtual async Task OnInactivatedAsync()
        {
        }

        protected virtual async Task<bool> OnTryLeaveAsync()
        {
            return true;
        }

        protected virtual async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
        {
        }

        protected virtual void OnConnected()
        {
        }

        protected virtual void OnDisconnected()
        {
        }

        protected virtual void OnSessionOpened()
        {
        }

        protected virtual void OnSessionClosed()
        {
        }

        /// <summary>
        /// Asks the host to close this
        /// </summary>
        protected void RequestClose()
        {
            // Nothing happens when no host has subscribed.
            this.CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnDispose()
        {
            // Device is null when SetupAsync never ran.
            if (this.Device != null)
            {
                this.Device.Connected -= this.HandleDeviceConnected;
                this.Device.Disconnected -= this.HandleDeviceDisconnected;
                this.Device.SessionOpened -= this.HandleDeviceSessionOpened;
                this.Device.SessionClosed -= this.HandleDeviceSessionClosed;
            }

            base.OnDispose();
        }

        private void HandleDeviceConnected(object sender, EventArgs e) => this.OnConnected();

        private void HandleDeviceDisconnected(object sender, DeviceDisconnectedEventArgs e) => this.OnDisconnected();

        private void HandleDeviceSessionOpened(object sender, EventArgs e) => this.OnSessionOpened();

        private void HandleDeviceSessionClosed(object sender, EventArgs e) => this.OnSessionClosed();
    }
}
