/*
 * Drives a two-state device control that switches one device element between an "adaptive" value
 * and a "level" value, and keeps the selected button in step with the device. Setup resolves the
 * element, the two target values and the event lists from Parameters. Once the activity is ready,
 * a periodic poll reads the element and maps its value to a button index. Setting Status from the
 * view writes the matching value to the device, raises the configured events and stamps a request
 * time. Until a poll confirms that value or the post-change delay passes, polls cannot overwrite
 * the user's choice, and Updated tells the view to refresh after each poll, change or disconnect.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Scheduling;

namespace Jaltelio.DST.Activities.OnOff.ViewModels
{
    /// <summary>
    /// Exported for the IoC container; the nested Definition registers it under the
    /// "adaptive-level" activity id.
    /// </summary>
    [Export]
    public class AdaptiveLevelActivityViewModel : ActivityViewModel<AdaptiveLevelActivityViewModel.Parameters>
    {
        #region Constants

        /// <summary>
        /// Status values are button indexes, with -1 meaning no button matches or the device is
        /// disconnected.
        /// </summary>
        private const int BUTTON_UNDEFINED = -1;
        private const int BUTTON_ADAPTIVE = 0;
        private const int BUTTON_LEVEL = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Stays null if setup cannot find the named element, which keeps CanChangeStatus false and
        /// makes each poll return at once.
        /// </summary>
        private IDeviceElement _deviceElement = null;
        /// <summary>
        /// Boxed as double for Real elements and as int for Enumeration elements; polls compare
        /// both kinds through Convert.ToInt64.
        /// </summary>
        private object _adaptiveValue = null;
        private object _levelValue = null;
        private DeviceEvent[] _adaptiveEvents;
        private DeviceEvent[] _levelEvents;

        [Import(true)]
        private readonly ISchedulingServices schedulingServices;

        #endregion

        #region Action Fields

        private bool _isButtonsAvailable = true;
        private long _status = BUTTON_UNDEFINED;
        /// <summary>
        /// Time of the last user-initiated change; a non-null value means a device write is waiting
        /// for a poll to confirm it.
        /// </summary>
        DateTime? _statusRequestTimestamp = null;
        /// <summary>
        /// How long a poll result that disagrees with the pending choice is ignored; it defaults to
        /// three seconds.
        /// </summary>
        private TimeSpan _postChangeUpdateDelay;

        #endregion

        #region Constructors

        public AdaptiveLevelActivityViewModel()
        {
        }

        #endregion

        #region [Properties] Update State

        public TimeSpan UpdateInterval
        {
            get;
            private set;
        }

        #endregion

        #region [Properties] View Actions

        #region Button

        public bool IsButtonsAvailable
        {
            get
            {
                return _isButtonsAvailable;
            }
            set
            {
                SetPropertyBackingField(ref _isButtonsAvailable, value);
            }
        }

        /// <summary>
        /// False while a change is pending, so the view cannot issue a second write before a poll
        /// accepts the first.
        /// </summary>
        public bool CanChangeStatus
        {
            get
            {
                return Device.CheckConnectionState() &&
                        _deviceElement != null &&
                        _statusRequestTimestamp == null;
            }
        }

        /// <summary>
        /// Setting this through the property runs OnStatusChanged; the poll writes _status
        /// directly, so reading the device never writes back to it.
        /// </summary>
        [Automated]
        public long Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetPropertyBackingField(ref _status, value, OnStatusChanged);
            }
        }

        #endregion

        #endregion

        #region Events

        public event EventHandler Updated;

        #endregion

        #region Overrides

        protected override async Task OnSetupAsync(Parameters parameters)
        {
            await base.OnSetupAsync(parameters);

            // Missing intervals fall back to one second of polling and three seconds of
            // post-change grace.
            UpdateInterval = parameters.UpdateInterval ?? TimeSpan.FromSeconds(1);
            _postChangeUpdateDelay = parameters.PostChangeUpdateDelay ?? TimeSpan.FromSeconds(3);

            _deviceElement = Device.GetElement(parameters.ElementName);

            if (_deviceElement == null)
            {
                this.LogError($"Unable to find device element: \"{parameters.ElementName}\" on device: \"{Device.Name}\" ({Device.Id}).");

                return;
            }

            // Compute the adaptive value and the level value according with the ValueType.
            switch (_deviceElement.ValueType)
            {
                // Unset parameters default to 0 for adaptive and 1 for level, typed as double here
                // and as int for enumerations; any other value type leaves both values null.
                case DeviceElementValueType.Real:
                    _adaptiveValue = parameters.AdaptiveValue ?? 0d;
                    _levelValue = parameters.LevelValue ?? 1d;

                    break;

                case DeviceElementValueType.Enumeration:
                    _adaptiveValue = parameters.AdaptiveValue ?? 0;
                    _levelValue = parameters.LevelValue ?? 1;

                    break;
            }

            // Each JSON token is parsed once into a device event here, and the arrays are reused
            // on every status change.
            _adaptiveEvents = (parameters.AdaptiveEvents.OrEmpty()
                                                        .Select(c => new DeviceEvent(DeviceEventContract.FromJToken(c))))
                                                        .ToArray();
            _levelEvents = (parameters.LevelEvents.OrEmpty()
                                                  .Select(c => new DeviceEvent(DeviceEventContract.FromJToken(c))))
                                                  .ToArray();
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            // Polls at UpdateInterval, passing the scheduler a predicate on IsDisposed; the direct
            // call after it reads the device once right away.
            schedulingServices.Schedule(UpdateInterval,
                                        SchedulationMode.Periodic,
                                        UpdateValueFromDeviceAsync,
                                        () => IsDisposed);
            UpdateValueFromDeviceAsync();
        }

        protected override void OnDisconnected()
        {
            base.OnDisconnected();

            // Clears the selection when the device drops, so no button shows a stale state.
            Status = BUTTON_UNDEFINED;

            Updated.Raise(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Declared async void so it fits the scheduler's callback. Each run refreshes the element
        /// with a 200 ms timeout, maps its value to a button and notifies the view even when no new
        /// value is accepted.
        /// </summary>
        private async void UpdateValueFromDeviceAsync()
        {
            if (!IsActive || _deviceElement == null)
            {
                return;
            }

            await Device.UpdateElementsAsync(new[] { _deviceElement.Name },
                                             TimeSpan.FromMilliseconds(200));

            int? newStatus = null;
            // Both sides are rounded to whole numbers, so for a Real element with values 0 and 1,
            // a reading of 0.2 selects ADAPTIVE and 0.8 selects LEVEL; if the two configured
            // values are equal, the adaptive test wins.
            if (Convert.ToInt64(_adaptiveValue) == Convert.ToInt64(_deviceElement.CurrentValue))
            {
                newStatus = BUTTON_ADAPTIVE;
            }
            else if (Convert.ToInt64(_levelValue) == Convert.ToInt64(_deviceElement.CurrentValue))
            {
                newStatus = BUTTON_LEVEL;
            }
            else
            {
                // The device element current value doesn't match neither the adaptive value nor the level value.
                this.LogError($"The current value: { _deviceElement.CurrentValue } on device element: \"{ _deviceElement.Name}\" on device: \"{ Device.Name}\" ({ Device.Id}) doesn't match neither the ADAPTIVE value: { _adaptiveValue}, the LEVEL value: { _levelValue}.");
            }

            // New status read can be accepted only if the time limit to wait a possible different response from the device has elapsed.
            // If there is no current update request pending and the new value matches the device element current value.
            if (newStatus.HasValue &&
                ShouldAcceptNewStatusValue(newStatus.Value))
            {
                // Written to the field rather than the property, so an accepted reading does not
                // trigger OnStatusChanged and another device write; clearing the timestamp ends
                // the pending request.
                _status = newStatus.Value;
                _statusRequestTimestamp = null;
            }

            // Raised every time because the setter was bypassed, and CanChangeStatus may have
            // flipped with the timestamp.
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("CanChangeStatus");

            Updated.Raise(this);
        }

        /// <summary>
        /// Decides whether a polled button may replace the current one. With a 3 s delay and LEVEL
        /// picked at t0, a poll at t0+1 s still reading ADAPTIVE is rejected and one reading LEVEL
        /// is accepted. From t0+4 s any reading is accepted, so a change made elsewhere eventually
        /// wins.
        /// </summary>
        private bool ShouldAcceptNewStatusValue(int newStatus)
        {
            if (!_statusRequestTimestamp.HasValue)
            {
                return true;
            }

            // If the device responds immediately with the new value.
            if(_status == newStatus)
            {
                return true;
            }
            
            // If the time limit to wait a possible different response from the device has elapsed for another source or edge tool instance.
            if (DateTime.UtcNow - _statusRequestTimestamp.Value > _postChangeUpdateDelay)
            {
                return true;
            }

            return false;
        }


        #endregion

        #region Action Methods

        /// <summary>
        /// Runs after the setter stores the new value. Stamping the time first makes polls that
        /// arrive during the awaits below ignore old readings, and it also disables
        /// CanChangeStatus.
        /// </summary>
        private async void OnStatusChanged()
        {
            _statusRequestTimestamp = DateTime.UtcNow;

            bool deviceIsConnected = Device.CheckConnectionState();

            // When the device is disconnected nothing is written, but Updated and the events below
            // still run.
            if (deviceIsConnected)
            {
                if (Status == BUTTON_ADAPTIVE)
                {
                    _deviceElement.EditedValue = _adaptiveValue;
                }
                else if (Status == BUTTON_LEVEL)
                {
                    _deviceElement.EditedValue = _levelValue;
                }

                await Device.SubmitEditedValuesAsync(false);
            }

            Updated.Raise(this);

            // UNDEFINED selects no list; otherwise the chosen events are raised in order, each
            // awaited before the next.
            DeviceEvent[] eventsToRaise = null;
            if (_status == BUTTON_ADAPTIVE)
            {
                eventsToRaise = _adaptiveEvents;
            }
            else if (_status == BUTTON_LEVEL)
            {
                eventsToRaise = _levelEvents;
            }

            foreach (var item in eventsToRaise.OrEmpty())
            {
                await Device.RaiseEventAsync(item.EventName, item.Target);
            }

            // Notified last, after all awaits, so the view re-reads CanChangeStatus; it stays
            // false until a poll clears the timestamp.
            NotifyPropertyChanged("CanChangeStatus");
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Settings passed to OnSetupAsync; null entries take the defaults applied there.
        /// </summary>
        public class Parameters
        {
            public TimeSpan? UpdateInterval
            {
                get;
                set;
            }

            public string ElementName
            {
                get;
                set;
            }

            public object AdaptiveValue
            {
                get;
                set;
            }

            public object LevelValue
            {
                get;
                set;
            }

            public JToken[] AdaptiveEvents
            {
                get;
                set;
            }

            public JToken[] LevelEvents
            {
                get;
                set;
            }

            public TimeSpan? PostChangeUpdateDelay
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Registers the activity; HelpContent expands to "Activities/adaptive-level.hlp", and the
        /// title reuses the "OnOff" string id.
        /// </summary>
        [Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Standard)]
        private class Definition : ActivityDefinitionBase<AdaptiveLevelActivityViewModel, Parameters>
        {
            public override string Id { get { return "adaptive-level"; } }

            public override string TitleStringId { get { return "OnOff"; } }

            public override string HelpContext { get { return Id; } }

            public override string HelpContent { get { return $"Activities/{Id}.hlp"; } }
        }

        #endregion
    }
}
