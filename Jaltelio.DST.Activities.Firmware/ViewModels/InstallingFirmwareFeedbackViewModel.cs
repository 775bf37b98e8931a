/*
 * Represents one firmware installation step on the installing page. Setup fixes the step's text
 * and whether it is major. The page then relays installer callbacks here to add child messages,
 * advance a child progress from 0 to 1, set a result message and set a status. Status drives the
 * localized StatusMessage. The explicit interface members expose the step's texts as plain
 * strings.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Dependent)]
    public class InstallingFirmwareFeedbackViewModel : ViewModelBase, IInstallFirmwareStepFeedback
    {
        public StringProxy Message { get; private set; }

        public StringProxy ResultMessage { get; private set; }

        public bool IsMajor { get; private set; }

        /// <summary>
        /// Null until the first AddChildProgress call, so HasChildProgress stays false for steps
        /// that never report sub-progress.
        /// </summary>
        public double? ChildProgress { get; private set; }

        /// <summary>
        /// Shows the fraction as a percentage, e.g. 0.5 gives "50 %"; a null value counts as 0.
        /// </summary>
        public string ChildProgressText => $"{(ChildProgress.GetValueOrDefault() * 100).RoundToInt()} %";

        public bool HasChildProgress => ChildProgress.HasValue;

        /// <summary>
        /// Yields null rather than throwing if Setup has not run.
        /// </summary>
        string IInstallFirmwareStepFeedback.Message => Message?.ToString();

        string IInstallFirmwareStepFeedback.ResultMessage => ResultMessage?.ToString();

        public void Setup(bool isMajor, string messageStringId, params object[] args)
        {
            IsMajor = isMajor;
            Message = CreateStringProxy(messageStringId, args);
        }

        public void AddChildMessage(string messageStringId, params object[] args)
        {
            var viewModel = GetViewModelFactory<InstallingFirmwareFeedbackChildMessageViewModel>()
                .CreateViewModel(vm => vm.Setup(messageStringId, args));

            _childMessageViewModels.Add(viewModel);
        }

        /// <summary>
        /// A null value or the -1 sentinel restarts at 0, and positive amounts accumulate. The sum
        /// is capped at 1, e.g. 0.9 plus 0.25 gives 1.15, which is clamped to 1. Zero or other
        /// negative amounts change nothing but still raise notifications.
        /// </summary>
        public void AddChildProgress(double amount)
        {
            if (!ChildProgress.HasValue || amount == -1)
            {
                // Reset progress
                ChildProgress = 0;
            }

            if (amount > 0)
            {
                ChildProgress += amount;
            }

            if (ChildProgress >= 1)
            {
                ChildProgress = 1;
            }

            // ChildProgress, ChildProgressText and HasChildProgress all derive from one value, so
            // every property is announced.
            NotifyAllPropertiesChanged();
        }

        public void SetResultMessage(string messageStringId, params object[] args)
        {
            ResultMessage = CreateStringProxy(messageStringId, args);
            NotifyPropertyChanged(nameof(ResultMessage));
        }

        private InstallFirmwareFeedbackStatus _status;
        public InstallFirmwareFeedbackStatus Status
        {
            get => _status;
            // StatusMessage is computed from Status, so its change is announced alongside.
            set => SetPropertyBackingField(ref _status, value, () => NotifyPropertyChanged(nameof(StatusMessage)));
        }

        public IEnumerable<InstallingFirmwareFeedbackChildMessageViewModel> ChildMessageViewModels => 
            _childMessageViewModels;

        public string StatusMessage
        {
            get
            {
                switch (Status)
                {
                    case InstallFirmwareFeedbackStatus.Ongoing:
                        return Strings.Get("Ongoing");
                    case InstallFirmwareFeedbackStatus.Error:
                        return Strings.Get("Error");
                    case InstallFirmwareFeedbackStatus.Skipped:
                        return Strings.Get("Skipped");
                    case InstallFirmwareFeedbackStatus.Success:
                        return Strings.Get("Success");
                    case InstallFirmwareFeedbackStatus.Warning:
                        return Strings.Get("Warning");
                    default:
                        // Any status value not listed above shows no text.
                        return "";
                }
            }
        }

        private readonly ObservableCollection<InstallingFirmwareFeedbackChildMessageViewModel> _childMessageViewModels =
            new ObservableCollection<InstallingFirmwareFeedbackChildMessageViewModel>();
    }
}
