/*
 * Drives the alarms activity screen, keeping a synchronized list of alarm view models built from
 * the device's alarms that currently have a code. Setup fills the list first, then OnReadyAsync
 * subscribes to every alarm's code changes and to the device's pump cleaning events, which
 * OnDispose detaches again. Each code change triggers a resync, refreshes command states and
 * raises Updated. Reset marks active alarms as manually reset, then raises each product resetter
 * event on the device and logs it.
 */
namespace Jaltelio.DST.Activities.Alarms.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jaltelio.DST.Commands;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Activities;
    using Jaltelio.DST.Framework.Activities.ViewModels;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Logging;
    using Jaltelio.DST.Presentation.ViewModels;
    using Jaltelio.DST.Presentation.ViewServices;

    /// <summary>
    /// View model for the alarms activity.
    /// </summary>
    /// <seealso cref="Jaltelio.DST.Framework.Activities.ViewModels.ActivityViewModel" />
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class AlarmsActivityViewModel : ActivityViewModel<AlarmsActivityViewModel.Parameters>
    {
        /// <summary>
        /// Invoked only by OnReset, which tolerates the field being null.
        /// </summary>
        public EventHandler ResetEventHandler;

        /// <summary>
        /// Indicates whether the pump cleaning process is currently running.
        /// </summary>
        private bool _isPumpCleaningRunning;

        /// <summary>
        /// Synchronizable view model collection for the <see cref="AlarmViewModel"/> instances.
        /// </summary>
        private readonly ISynchronizableViewModelCollection<AlarmViewModel> alarmViewModels;

        /// <summary>
        /// IEventLogServices.
        /// </summary>
        [Import(allowDefault: true)]
        private readonly IEventLogServices eventLogServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmsActivityViewModel"/> class.
        /// </summary>
        public AlarmsActivityViewModel()
        {
            // CanReset is re-queried whenever Commands.NotifyAll runs, which happens on every
            // alarm code change.
            ResetCommand = Commands.CreateAsyncCommand("reset", ResetAsync, CanReset);

            // The factory calls this source on each SynchronizeAsync and rebuilds the list from
            // its result.
            alarmViewModels = GetSynchronizableViewModelCollectionFactory<AlarmViewModel>().CreateCollection<IAlarm>(async () =>
            {
                // Alarms without a current code are left out, and a missing timestamp sorts last:
                // timestamps 10:00, none, 09:00 give 09:00, 10:00, none.
                return Device.Alarms
                    .Where(a => a.CurrentCode != null)
                    .OrderBy(a => a.Timestamp ?? DateTime.MaxValue);
            });
        }

        /// <summary>
        /// Gets the reset command.
        /// </summary>
        /// <value>
        /// The reset command.
        /// </value>
        public ICommand ResetCommand { get; }

        /// <summary>
        /// Gets the <see cref="AlarmViewModel"/> instances for the alarms of this device.
        /// </summary>
        /// <value>
        /// The <see cref="AlarmViewModel"/> instances for the alarms of this device.
        /// </value>
        public IEnumerable<AlarmViewModel> AlarmViewModels => alarmViewModels;

        public event EventHandler Updated;

        /// <summary>
        /// Setting this raises no property change notification.
        /// </summary>
        public bool AlarmIsActive { get; set; }

        public bool IsPumpCleaningRunning
        {
            get
            {
                return _isPumpCleaningRunning;
            }
            set
            {
                _isPumpCleaningRunning = value;
                // A notification is raised on every assignment, even when the value is unchanged.
                OnPropertyChanged(nameof(IsPumpCleaningRunning));
            }
        }

        /// <inheritdoc/>
        protected override void OnDispose()
        {
            // Handlers are removed only from the alarms present in Device.Alarms at dispose time.
            foreach (var alarm in Device.Alarms)
            {
                alarm.CurrentCodeChanged -= HandleAlarmCurrentCodeChanged;
            }
            Device.PumpCleaningStarted -= HandlePumpCleaningStarted;
            Device.PumpCleaningFinished -= HandlePumpCleaningFinished;

            base.OnDispose();
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            foreach (var alarm in Device.Alarms)
            {
                alarm.CurrentCodeChanged += HandleAlarmCurrentCodeChanged;
            }

            Device.PumpCleaningStarted += HandlePumpCleaningStarted;
            Device.PumpCleaningFinished += HandlePumpCleaningFinished;
        }

        private void HandlePumpCleaningStarted(object sender, EventArgs e)
        {
            IsPumpCleaningRunning = true;
        }

        private void HandlePumpCleaningFinished(object sender, EventArgs e)
        {
            IsPumpCleaningRunning = false;
        }

        /// <inheritdoc/>
        protected override async Task OnSetupAsync(Parameters parameters)
        {
            await base.OnSetupAsync(parameters);

            // The list is populated during setup, before OnReadyAsync attaches the change
            // handlers.
            await alarmViewModels.SynchronizeAsync();
        }

        private async Task ResetAsync()
        {
            try
            {
                // Only alarms with a current code are flagged, and each AlarmViewModel refreshes
                // through its IsManuallyResetChanged subscription.
                foreach (var alarm in Device.Alarms)
                {
                    if (alarm.CurrentCode != null)
                    {
                        alarm.IsManuallyReset = true;
                    }
                }
                // Resetters run in order, and each one's log entry is awaited before the next
                // starts. When the optional log service was not imported, the expression awaits a
                // completed task instead.
                foreach (var resetter in Device.Product.AlarmResetters)
                {
                    await Device.RaiseEventAsync(resetter.Event.EventName, resetter.Event.Target);
                    await (eventLogServices?.CreateItemAsync("reset-alarms", "ResettingAlarms", DateTime.UtcNow, comment: null, content: new ResetAlarmsEventLogItemType.Content() { Resetter = resetter.Title }, deviceId: Device.Id, sessionId: null, siteId: Device.SiteId) ?? Task.CompletedTask);
                }
            }
            catch (DeviceSequenceVerificationFailedException ex)
            {
                // Only this exception type is caught, so anything else propagates. Alarms already
                // flagged stay flagged, and resetters already raised are not undone.
                await DialogServices.ShowOkMessageBoxAsync(Strings.Get("FailedToResetAlarms"), ex.Message, MessageBoxIcon.Error);
            }
        }

        protected virtual void OnReset()
        {
            ResetEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private bool CanReset() => Device.CheckConnectionState(isDisconnectingAccepted: false);

        private void HandleAlarmCurrentCodeChanged(object sender, EventArgs e)
        {
            InvokeOnUIThread(() =>
            {
                // Synchronization is not awaited, so Updated can fire before the list has finished
                // updating.
                _ = alarmViewModels.SynchronizeAsync();

                Commands.NotifyAll();

                Updated.Raise(this);
            });
        }

        [Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
        private class Definition : ActivityDefinitionBase<AlarmsActivityViewModel, Parameters>
        {
            /// <summary>
            /// The Id also serves as the help context and builds the help path, giving
            /// "Activities/alarms.hlp".
            /// </summary>
            public override string Id => "alarms";

            public override string TitleStringId => "Alarms";

            public override string HelpContext => Id;

            public override string HelpContent => $"Activities/{Id}.hlp";
        }

        /// <summary>
        /// The activity takes no setup parameters, so this type carries no members.
        /// </summary>
        public class Parameters
        {
        }
    }
}
