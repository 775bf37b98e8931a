/*
 * At setup the activity creates its wizard over a fresh, empty ChangeFirmwareContext and
 * subscribes to its Finished event, which makes the activity request its own close. A request to
 * leave is answered by the wizard's CanCloseAsync, so the wizard decides whether the user may go.
 * Dispose removes the Finished handler before the base disposal. The nested Definition exports the
 * activity as a singleton with the id "firmware" and derives its help context and help file path
 * from that id.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Wizard;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    /// <summary>
    /// Changes the firmware of the device with the change-firmware wizard; closes when the wizard finishes.
    /// </summary>
    [Export]
    public class FirmwareActivityViewModel : ActivityViewModel<FirmwareActivityViewModel.Parameters>, IWizardViewModelProvider
    {
        public ChangeFirmwareWizardViewModel WizardViewModel { get; private set; }

        public IWizardViewModel GetWizardViewModel()
        {
            return this.WizardViewModel;
        }

        protected override async Task OnSetupAsync(Parameters parameters)
        {
            await base.OnSetupAsync(parameters);

            // A new context on each setup, so choices from an earlier run of the wizard do not
            // carry over.
            this.WizardViewModel = this.GetViewModelFactory<ChangeFirmwareWizardViewModel>().CreateViewModel(new ChangeFirmwareContext());
            this.WizardViewModel.Finished += this.HandleWizardFinished;
        }

        /// <summary>
        /// Relies on OnSetupAsync having run, since WizardViewModel is only assigned there.
        /// </summary>
        protected override Task<bool> OnTryLeaveAsync()
        {
            return this.WizardViewModel.CanCloseAsync();
        }

        protected override void OnDispose()
        {
            // Covers disposal before setup, when no wizard exists yet.
            if (this.WizardViewModel != null)
            {
                this.WizardViewModel.Finished -= this.HandleWizardFinished;
            }

            base.OnDispose();
        }

        private void HandleWizardFinished(object sender, EventArgs e)
        {
            this.RequestClose();
        }

        public class Parameters
        {
        }

        [Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
        private class Definition : ActivityDefinitionBase<FirmwareActivityViewModel, Parameters>
        {
            public override string Id => "firmware";

            public override string TitleStringId => "ChangeSoftware";

            public override string HelpContext => this.Id;

            /// <summary>
            /// With the id "firmware" this gives "Activities/firmware.hlp".
            /// </summary>
            public override string HelpContent => "Activities/" + this.Id + ".hlp";
        }
    }
}
