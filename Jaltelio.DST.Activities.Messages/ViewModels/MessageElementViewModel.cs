/*
 * Represents one configured device element in the messages list: its displayed text, a severity
 * colour and whether its conditions currently allow it to be shown. Setup must run first, since it
 * binds the element, conditions and interval that readiness and evaluation use. On ready it
 * evaluates once, marks itself ready and schedules repeated evaluation, each pass refreshing the
 * elements the conditions reference before evaluating them. Until ready, IsAvailable returns the
 * stored value; after that the getter evaluates the conditions on every read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Scheduling;
using Timer = System.Timers.Timer;

namespace Jaltelio.DST.Activities.Messages.ViewModels
{
    [Export]
    public class MessageElementViewModel : ViewModelBase<IDevice>
    {
        private string _elementName;
        private bool _isReady;
        private bool _isAvailable;
        private MessageType? _messageType;
        private TimeSpan? _updateInterval;

        /// <summary>
        /// Built in Setup; never null after it, and empty when the configuration has no conditions.
        /// </summary>
        private DeviceElementCondition[] _conditions;

        [Import(true)]
        private readonly ISchedulingServices _schedulingServices;

        #region Public properties

        public IDeviceElement DeviceElement { get; private set; }

        public string CurrentValue => GetCurrentValue();

        public bool IsAvailable
        {
            get => GetIsAvailable();
            set => SetPropertyBackingField(ref _isAvailable, value);
        }

        // A WPF brush, made only when a view asks for it (typed object so that the view model runs without WPF loaded).
        public object Color => _messageType switch
        {
            MessageType.Info => Brushes.Black,
            MessageType.Success => Brushes.Green,
            MessageType.Warning => Brushes.Orange,
            MessageType.Alert => Brushes.Red,
            _ => Brushes.Black
        };

        /// <summary>
        /// Found by walking up the view model tree; readiness and every evaluation read it, so this
        /// view model has to sit under a MessagesActivityViewModel.
        /// </summary>
        internal MessagesActivityViewModel ActivityViewModel => this.FindAncestorViewModelOfType<MessagesActivityViewModel>();

        #endregion

        #region Internal methods
        internal void Setup(MessageElementConfiguration configuration)
        {
            _elementName = configuration.ElementName;
            DeviceElement = Model.GetElement(configuration.ElementName);
            _updateInterval = configuration.UpdateInterval;
            _messageType = configuration.MessageType;

            _conditions = (configuration.Conditions).OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();
        }
        #endregion

        #region ViewModelBase implementation

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            // Perform initial evaluation
            await EvaluateAvailabilityAsync();

            // Set only after the first evaluation, so the getter keeps returning the stored value
            // until real data has been checked.
            _isReady = true;

            // An interval in the configuration wins over the activity's one, e.g. null here with a
            // 5 s activity setting gives 5 s; the evaluation task is discarded, not awaited.
            _schedulingServices.Schedule(_updateInterval ?? ActivityViewModel.UpdateInterval, SchedulationMode.WaitForCompletion, () => _ = EvaluateAvailabilityAsync(), () => IsDisposed);
        }
        #endregion

        #region Implementation

        private bool GetIsAvailable()
        {
            if (!_isReady)
            {
                return _isAvailable;
            }

            try
            {
                // A null result counts as not available.
                return Model.EvaluateConditions(_conditions.OrEmpty()).GetValueOrDefault();
            }
            catch (Exception)
            {
                // As the scheduled evaluation: the last availability stays.
                return _isAvailable;
            }
        }
        private string GetCurrentValue()
        {
            // A missing element or value hands null to Strings.Get.
            return Strings.Get(DeviceElement?.CurrentValue?.ToString());
        }

        private async Task EvaluateAvailabilityAsync()
        {
            if (ActivityViewModel.IsActive == false)
            {
                return;
            }

            // When the check fails, no refresh is done and conditions are evaluated on values
            // already held; Distinct makes two conditions on the same element request it once.
            if (Model.CheckConnectionState(false))
            {
                // Determine with any missing elements need to update
                var elementsToUpdate = _conditions
                    .OrEmpty()
                    .SelectMany(c => c.GetReferencedDeviceElementNames())
                    .Distinct()
                    .ToArray();

                // If we have any elements to refresh, given there caches are set to be very short-lived
                // this should end up being a server refresh.
                if (elementsToUpdate.Any())
                {
                    await Model.UpdateElementsAsync(elementsToUpdate, TimeSpan.FromMilliseconds(100), false);
                }
            }

            // Finally, retrieve the current values from the available elements and update this item's availability
            // via condition evaluation.
            try
            {
                IsAvailable = Model.EvaluateConditions(_conditions.OrEmpty()).GetValueOrDefault();
            }
            catch (Exception e)
            {
                // On failure IsAvailable keeps its previous value.
                this.LogError($"Failed to update display element availability for: {_elementName}. Reason: {e.Message}");
            }
        }
        #endregion
    }
}
