/*
 * Keeps one child alert view model per enabled alert and marks each one active when the alert
 * provider model reports that alert available. Setting EnabledAlerts rebuilds the children. The
 * model's availability-changed event, subscribed only while the model is attached, refreshes just
 * their active flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Framework.UI.ViewModels
{
    [Export]
    public class AlertsViewModel : ViewModelBase<IAlertProvider>
    {
        Alert[] enabledAlerts;
        ObservableCollection<AlertViewModel> alertViewModels = new ObservableCollection<AlertViewModel>();

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.AvailableAlertsChanged += HandleAvailableAlertsChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            // Detaching mirrors the subscribe step, so availability changes stop updating the
            // children after teardown.
            Model.AvailableAlertsChanged -= HandleAvailableAlertsChanged;

            base.OnUnsubscribeFromModel();
        }

        public Alert[] EnabledAlerts
        {
            get { return enabledAlerts; }
            set { SetPropertyBackingField(ref enabledAlerts, value, OnEnabledAlertsChanged); }
        }

        public IEnumerable<AlertViewModel> AlertViewModels
        {
            get { return alertViewModels; }
        }

        void HandleAvailableAlertsChanged(object sender, EventArgs e)
        {
            UpdateAlertViewModels();
        }

        /// <summary>
        /// Re-queries availability for every current child; alerts outside EnabledAlerts are never
        /// checked.
        /// </summary>
        void UpdateAlertViewModels()
        {
            foreach (var alertViewModel in alertViewModels)
            {
                alertViewModel.IsActive = Model.IsAlertAvailable(alertViewModel.Alert);
            }
        }

        void OnEnabledAlertsChanged()
        {
            // Clearing first means that assigning null leaves an empty list rather than stale
            // children.
            alertViewModels.Clear();

            if (enabledAlerts == null)
            {
                return;
            }

            foreach (var alert in EnabledAlerts)
            {
                var alertViewModel = GetViewModelFactory<AlertViewModel>().CreateViewModel();
                alertViewModel.Alert = alert;

                alertViewModels.Add(alertViewModel);
            }

            // New children start inactive because the bool field defaults to false; without this
            // query they would stay inactive until the next model event.
            UpdateAlertViewModels();
        }
    }
}
