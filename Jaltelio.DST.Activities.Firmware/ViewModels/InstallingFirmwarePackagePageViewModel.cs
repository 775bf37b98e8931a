/*
 * Drives the installing page of the firmware-change wizard and acts as the feedback sink for the
 * device's firmware installation. When the page is ready it logs the USB cable count, then calls
 * InstallFirmwareAsync twice with this object as feedback. The first call runs with IsMeasuring
 * set, so only AddProgress has an effect and it adds to TotalProgress. The second call runs
 * normally, so steps, child messages and Progress reach the UI. Each BeginStep creates a step view
 * model, and later callbacks update the last one in the list. When the second call returns,
 * closing and moving next are unlocked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Wizard;
using Jaltelio.DST.Services;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Dependent)]
    public class InstallingFirmwarePackagePageViewModel : 
        WizardPageViewModelBase<ChangeFirmwareWizardViewModel, ChangeFirmwareContext>, 
        IInstallFirmwareFeedback
    {
        /// <summary>
        /// Back, Finish and Close are switched off. Leaving the page is governed by CanMoveNext and
        /// CanCloseAsync.
        /// </summary>
        public InstallingFirmwarePackagePageViewModel()
        {
            IsFinishAvailable = false;
            IsBackAvailable = false;
            IsNextAvailable = true;
            IsCloseAvailable = false;
        }

        public override string Title => Strings.Get("InstallingSoftware");

        /// <summary>
        /// Optional import, so it may be null; the cable check then falls back to one cable.
        /// </summary>
        [Import(optional: true)]
        private readonly IDeviceServices _deviceServices;

        #region IInstallFirmwareFeedback implementation

        IDialogServices IInstallFirmwareFeedback.DialogServices => DialogServices;

        public bool IsMeasuring { get; private set; }
        
        public bool IsFaulted { get; private set; }

        /// <summary>
        /// True only after the second installation call has returned and no step has ended in
        /// Error.
        /// </summary>
        public bool IsSuccess => _isFirmwareChangeFinished && !IsFaulted;

        private double _progress;
        public double Progress
        {
            get => _progress;
            set => SetPropertyBackingField(ref _progress, value);
        }

        private double _totalProgress;
        public double TotalProgress
        {
            get => _totalProgress;
            set => SetPropertyBackingField(ref _totalProgress, value);
        }

        private readonly ObservableCollection<InstallingFirmwareFeedbackViewModel> _feedbackViewModels =
            new ObservableCollection<InstallingFirmwareFeedbackViewModel>();

        public IEnumerable<InstallingFirmwareFeedbackViewModel> FeedbackViewModels => _feedbackViewModels;

        public override async Task<bool> CanCloseAsync()
        {
            // Closing is refused until both installation calls have completed, even after a fault.
            return _isFirmwareChangeFinished;
        }

        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return $"{WizardViewModel.ActivityViewModel.Model.AutomationId}.installing-firmware-page.{WizardViewModel.Device.Id}";
        }

        public override Type GetNextPageViewModelType()
        {
            return typeof(FirmwarePackageInstallationCompletedPageViewModel);
        }

        /// <summary>
        /// Moving on is allowed as soon as any step reports Error, before the installation
        /// finishes.
        /// </summary>
        public override bool CanMoveNext => _isFirmwareChangeFinished || IsFaulted;

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            // The count is 2 only when the service is present and reports dual cables. A missing
            // service or a false result gives 1, which is logged as a warning.
            var usbCablesCount = _deviceServices?.IsPcmConnectedWithDualCables(WizardViewModel.Device) == true ? 2 : 1;

            if (usbCablesCount == 2)
            {
                this.LogInfo(Strings.Format("Number of USB cables connected to PCM when starting upgrade: {0}", usbCablesCount));
            }
            else
            {
                this.LogWarning(Strings.Format("Number of USB cables connected to PCM when starting upgrade: {0}", usbCablesCount));
            }

            // The first pass sets IsMeasuring, so step callbacks are ignored and AddProgress
            // builds up TotalProgress. The second pass reports into Progress and the step list.
            // Only after that is the page marked finished and the automation event raised with the
            // success flag.
            InvokeOnUIThread(async () =>
            {
                IsMeasuring = true;
                await WizardViewModel.Device
                    .InstallFirmwareAsync(Model.FirmwarePackage, Model.SerialPort, Model.FileContexts, this);

                IsMeasuring = false;
                await WizardViewModel.Device
                    .InstallFirmwareAsync(Model.FirmwarePackage, Model.SerialPort, Model.FileContexts, this);

                _isFirmwareChangeFinished = true;
                NotifyAllPropertiesChanged();

                AutomationContext.EnqueueEvent("installation-completed", !IsFaulted);
            });
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            context
                .WithProperty("is-successful", () => IsSuccess)
                .WithProperty("is-failed", () => IsFaulted)
                .WithProperty("has-software-upgrade-finished", () => _isFirmwareChangeFinished)
                .WithProperty("can-move-next", () => CanMoveNext)
                .WithProperty("status-list", () => _feedbackViewModels.Select(vm => new { vm.Message, vm.Status })
                    .ToDictionary(vm => vm.Message, vm => vm.Status));
        }

        void IInstallFirmwareFeedback.BeginStep(bool isMajor, string messageStringId, params object[] args)
        {
            // No steps are recorded during the measuring pass. The other step callbacks skip then
            // too, which keeps them aligned with BeginStep.
            if (IsMeasuring)
            {
                return;
            }

            InvokeOnUIThreadAsync(() =>
            {
                var feedback = GetViewModelFactory<InstallingFirmwareFeedbackViewModel>()
                    .CreateViewModel(vm => vm.Setup(isMajor, messageStringId, args));

                // The step is kept both in the wizard context and in the page's own list, which
                // the later callbacks read.
                Model.FeedbackSteps.Add(feedback);
                _feedbackViewModels.Add(feedback);
            });
        }

        void IInstallFirmwareFeedback.EndStep(InstallFirmwareFeedbackStatus status, string messageStringId, params object[] args)
        {
            if (IsMeasuring)
            {
                return;
            }

            // Set at once on the calling thread, so IsFaulted and CanMoveNext reflect the error
            // before the queued UI update runs.
            if (status == InstallFirmwareFeedbackStatus.Error)
            {
                IsFaulted = true;
            }

            InvokeOnUIThreadAsync(() =>
            {
                // Targets the most recently begun step and relies on BeginStep's queued action
                // having run first. Outside debug builds, an empty list makes Last throw
                // InvalidOperationException.
                Debug.Assert(_feedbackViewModels.Count > 0);

                var feedback = _feedbackViewModels.Last();
                feedback.Status = status;

                // A null id keeps any earlier result message and only updates the status.
                if (messageStringId != null)
                {
                    feedback.SetResultMessage(messageStringId, args);
                }

                // Refreshes page-level bindings such as IsFaulted and CanMoveNext after the status
                // change.
                NotifyAllPropertiesChanged();
            });
        }

        void IInstallFirmwareFeedback.AddChildMessage(string childMessageStringId, params object[] args)
        {
            if (IsMeasuring)
            {
                return;
            }

            InvokeOnUIThreadAsync(() =>
            {
                Debug.Assert(_feedbackViewModels.Count > 0);

                var feedback = _feedbackViewModels.Last();
                feedback.AddChildMessage(childMessageStringId, args);
            });
        }

        void IInstallFirmwareFeedback.AddChildProgress(double amount)
        {
            if (IsMeasuring)
            {
                return;
            }

            InvokeOnUIThreadAsync(() =>
            {
                Debug.Assert(_feedbackViewModels.Count > 0);

                var feedback = _feedbackViewModels.Last();
                feedback.AddChildProgress(amount);
            });
        }

        void IInstallFirmwareFeedback.AddProgress(double amount)
        {
            InvokeOnUIThreadAsync(() =>
            {
                // IsMeasuring is read when the queued action runs, not when the call arrives.
                // Amounts from the measuring pass go to TotalProgress and later ones go to
                // Progress.
                if (IsMeasuring)
                {
                    TotalProgress += amount;
                }
                else
                {
                    Progress += amount;
                }
            });
        }

        /// <summary>
        /// Set only after both installation calls return. CanCloseAsync, CanMoveNext and IsSuccess
        /// all depend on it.
        /// </summary>
        private bool _isFirmwareChangeFinished;

        #endregion
    }
}
