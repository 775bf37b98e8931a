/*
 * Hosts the messages activity: from its parameters it builds one element view model per configured
 * message and shares an update interval those elements fall back to. Setup stores the parameters
 * before building the list and subscribes to the device's factory-reset event, which rebuilds the
 * list on the UI thread; disposal removes that subscription. For automation it publishes each
 * element's availability and value, and a nested definition registers the activity under the id
 * messages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Activities.Messages.ViewModels
{
    [Export]
    public partial class MessagesActivityViewModel : ActivityViewModel<MessagesActivityViewModel.Parameters>
    {
        private Parameters _parameters;
        private TimeSpan _updateInterval;
        private MessageElementViewModel[] _messageElementViewModels;

        #region Properties

        public TimeSpan UpdateInterval => _updateInterval;

        public System.Collections.Generic.IEnumerable<MessageElementViewModel> MessageElementViewModels => _messageElementViewModels;

        #endregion

        #region Framework.Activities.ViewModels.ActivityViewModel Implementation

        protected override async Task OnSetupAsync(Parameters parameters)
        {
            await base.OnSetupAsync(parameters);

            // Falls back to 5 seconds when parameters or their interval are null.
            _updateInterval = parameters?.UpdateInterval ?? TimeSpan.FromSeconds(5.0);
            _parameters = parameters;

            // Must follow the assignment above, as the loader reads the stored parameters.
            LoadMessageElements();

            Device.FactoryResetCompleted += HandleFactoryResetCompleted;
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            // Add all messages
            foreach (var me in _messageElementViewModels)
            {
                // Values are read through lambdas at access time; an element named Serial gives
                // the properties SerialIsAvailable and Serial.
                context
                    .WithProperty($"{me.DeviceElement.Name}IsAvailable", () => me.IsAvailable)
                    .WithProperty(me.DeviceElement.Name, () => me.CurrentValue);
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Null parameters or a null list give an empty array; each configuration gets a new view
        /// model for Device, set up with that configuration.
        /// </summary>
        private void LoadMessageElements()
        {
            // Map any loaded messages to a view model
            _messageElementViewModels = (_parameters?.MessageElements).OrEmpty()
                .Select(me => GetViewModelFactory<MessageElementViewModel>().CreateViewModel(Device, vm => vm.Setup(me))).ToArray();
        }

        private void HandleFactoryResetCompleted(object sender, EventArgs e)
        {
            // NOTE : Device data may be reset as part of factory reset so we need to perform
            // updates in case (for example) a serial number element is bound to one of the displays.
            InvokeOnUIThread(async () =>
            {
                LoadMessageElements();
                // The array is replaced, not changed in place, so the property change has to be
                // raised for views to pick up the new list.
                OnPropertyChanged(nameof(MessageElementViewModels));
            });
        }

        protected override void OnDispose()
        {
            Device.FactoryResetCompleted -= HandleFactoryResetCompleted;
            base.OnDispose();
        }
        #endregion
    }

    #region Parameters

    public partial class MessagesActivityViewModel
    {
        public class Parameters
        {
            public MessageElementConfiguration[] MessageElements { get; set; }

            public TimeSpan? UpdateInterval { get; set; }
        }
    }
    #endregion

    #region Definition

    public partial class MessagesActivityViewModel
    {
        [Export(typeof(Jaltelio.DST.Framework.IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
        private class Definition : ActivityDefinitionBase<MessagesActivityViewModel, Parameters>
        {
            #region Properties

            public override string Id => "messages";

            public override string TitleStringId => "OnOff";

            public override string HelpContext => Id;

            /// <summary>
            /// For this id the path is Activities/messages.hlp.
            /// </summary>
            public override string HelpContent => $"Activities/{Id}.hlp";

            #endregion
        }
    }
    #endregion
}
