/*
 * A wizard page that shows a caution message and renames Next to "Acknowledge". Finish is switched
 * off, so going on means acknowledging, which leads to the file options page. Its automation path
 * joins the activity model's automation id, the page name and the device id.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Wizard;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    /// <summary>
    /// Warns that only one USB cable connects the PCM; the user acknowledges it to go on.
    /// </summary>
    [Export]
    public class FirmwareFileDualPcmWarningPageViewModel : WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>
    {
        public FirmwareFileDualPcmWarningPageViewModel()
        {
            IsFinishAvailable = false;
        }

        public override string Title
        {
            get { return Strings.Get(@"Caution"); }
        }

        public override string NextCaption
        {
            get { return Strings.Get(@"Acknowledge"); }
        }

        public string Message
        {
            get { return Strings.Get(@"DualPcmWarning"); }
        }

        public override Type GetNextPageViewModelType()
        {
            return typeof(FirmwareFileOptionsPageViewModel);
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            // For example "<activity id>.firmware-file-dual-pcm-warning-page.<device id>";
            // WizardViewModel.Device requires the wizard's parent to be an ActivityViewModel.
            return WizardViewModel.ActivityViewModel.Model.AutomationId + ".firmware-file-dual-pcm-warning-page." + WizardViewModel.Device.Id;
        }
    }
}
