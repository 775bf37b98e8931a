/*
 * Summary page shown just before installation. When it becomes ready it loads the localized
 * installation instructions, turns each literal backslash-n pair into a LineBreak element, and has
 * the help service build content from that text for binding. Its Next caption is the
 * start-installation string, and it always leads to InstallingFirmwarePackagePageViewModel.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Help;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Wizard;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    [Export]
    public class ReadyToInstallFirmwarePackagePageViewModel : WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>
    {
        [Import(true)]
        private readonly IHelpServices helpServices = null;
        private string firmwareInstallationInstructions;

        public ReadyToInstallFirmwarePackagePageViewModel()
        {
            IsFinishAvailable = false;
            IsCloseAvailable = false;
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            // @"\n" is the two characters backslash and n, not a newline. For example,
            // "Connect\nPower" becomes "Connect<LineBreak/>Power".
            var installationInstructionsText = Strings.Get("SoftwareInstallationInstructions").Replace(@"\n", "<LineBreak/>");

            var helpInfo = await helpServices.CreateHelpAsync(installationInstructionsText);

            // The value is assigned through the property so SetPropertyBackingField raises the
            // change after the asynchronous load finishes.
            FirmwareInstallationInstructions = helpInfo.Content;
        }

        public override string Title
        {
            get { return Strings.Get(@"Summary"); }
        }

        public override string NextCaption
        {
            get { return Strings.Get(@"StartInstallation"); }
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            // Follows the same "<activity id>.<page segment>.<device id>" scheme as the other
            // wizard pages.
            return WizardViewModel.ActivityViewModel.Model.AutomationId + ".ready-to-install-firmware-page." + WizardViewModel.Device.Id;
        }
            

        public override Type GetNextPageViewModelType()
        {
            return typeof(InstallingFirmwarePackagePageViewModel);
        }

        public string FirmwareInstallationInstructions
        {
            get { return firmwareInstallationInstructions; }
            set { SetPropertyBackingField(ref firmwareInstallationInstructions, value); }
        }
    }
}
