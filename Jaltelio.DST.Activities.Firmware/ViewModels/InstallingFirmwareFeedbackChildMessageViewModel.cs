/*
 * Holds one localized sub-message under an installation step: Setup turns a string id and its
 * format arguments into the StringProxy shown as Message.
 */
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Dependent)]
    public class InstallingFirmwareFeedbackChildMessageViewModel : ViewModelBase
    {
        public void Setup(string messageStringId, params object[] args)
        {
            Message = CreateStringProxy(messageStringId, args);
        }

        public StringProxy Message { get; private set; }
    }
}
