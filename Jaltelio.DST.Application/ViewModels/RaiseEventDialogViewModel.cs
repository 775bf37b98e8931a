/*
 * Backs a simple dialog form that collects an event name and a DeviceEventTarget, each field
 * raising change notifications through SetPropertyBackingField.
 */
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Services.Storage;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class RaiseEventDialogViewModel : DialogViewModelBase
    {
        private string eventName;
        private DeviceEventTarget target;

        public override string Title => "Raise event";

        [FormProperty("Event name", ShowIsRequiredText = true)]
        public string EventName
        {
            get => eventName;
            set => SetPropertyBackingField(ref eventName, value);
        }

        /// <summary>
        /// The field is never initialized here, so it holds the default DeviceEventTarget value
        /// until the user sets it.
        /// </summary>
        [FormProperty("Target", ShowIsRequiredText = true)]
        public DeviceEventTarget Target
        {
            get => target;
            set => SetPropertyBackingField(ref target, value);
        }
    }
}
