/*
 * The wizard's last page: it offers Finish alone (Back, Next and Close are switched off) and has
 * no next page. Success is judged from the feedback steps that the installation recorded in the
 * shared context. The result message comes from the package's own success or error string id, or a
 * default id, formatted with the package's display name. Automation sees both the success flag and
 * the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Wizard;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    /// <summary>
    /// The last page of the change-firmware wizard: the result of the installation and its steps.
    /// </summary>
    [Export]
    public class FirmwarePackageInstallationCompletedPageViewModel : WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>
    {
        public FirmwarePackageInstallationCompletedPageViewModel()
        {
            IsFinishAvailable = true;
            IsBackAvailable = false;
            IsNextAvailable = false;
            IsCloseAvailable = false;
        }

        public override string Title => Strings.Get("SoftwareInstallationCompleted");

        /// <summary>
        /// An empty list of steps counts as success; a single step with Error status makes the
        /// whole result a failure.
        /// </summary>
        public bool IsSuccess => !Model.FeedbackSteps.Any(step => step.Status == InstallFirmwareFeedbackStatus.Error);

        /// <summary>
        /// The package's string id is used when it is not null, otherwise the default id; either
        /// way the package display name is the format argument.
        /// </summary>
        public string ResultMessage => IsSuccess
            ? Strings.Format(Model.FirmwarePackage.SuccessMessageStringId ?? "DefaultSoftwareInstallationSuccessMessage", Model.FirmwarePackage.DisplayName)
            : Strings.Format(Model.FirmwarePackage.ErrorMessageStringId ?? "DefaultSoftwareInstallationErrorMessage", Model.FirmwarePackage.DisplayName);

        public IEnumerable<IInstallFirmwareStepFeedback> FeedbackSteps => Model.FeedbackSteps;

        public override Type GetNextPageViewModelType()
        {
            // Null marks this as the last page of the wizard.
            return null;
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return $"{WizardViewModel.ActivityViewModel.Model.AutomationId}.firmware-package-installation-completed-page.{WizardViewModel.Device.Id}";
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            // The properties are passed as lambdas, so automation reads their current values each
            // time rather than values captured here.
            context
                .WithProperty("is-successful", () => IsSuccess)
                .WithProperty("result-message", () => ResultMessage);
        }
    }
}
