/*
 * A wizard over a ChangeFirmwareContext that starts at the select-package page. Its pages use the
 * parent activity and that activity's device, for example to build their automation paths.
 */
using System;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels.Wizard;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    /// <summary>
    /// The change-firmware wizard of the firmware activity, its parent view model.
    /// </summary>
    [Export]
    public class ChangeFirmwareWizardViewModel : WizardViewModelBase<ChangeFirmwareContext>
    {
        /// <summary>
        /// The as cast gives null when the parent is not an ActivityViewModel, and Device then
        /// throws, so this wizard must be created under an ActivityViewModel.
        /// </summary>
        public ActivityViewModel ActivityViewModel => this.ParentViewModel as ActivityViewModel;

        public IDevice Device => this.ActivityViewModel.Device;

        protected override Type GetFirstPageViewModelType()
        {
            return typeof(SelectFirmwarePackagePageViewModel);
        }
    }
}
