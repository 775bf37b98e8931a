/*
 * Hosts an activity inside a dialog. When the dialog becomes ready, it finds the enclosing device
 * workspace area and creates the activity view model from the factory for the definition's
 * ViewModelType. It then sets that view model up with the area's device, subscribes to
 * CloseRequested, activates it, and only then publishes it through ActivityViewModel. Closing
 * needs the agreement of both the base dialog and the activity.
 */
namespace Jaltelio.DST.Application.ViewModels
{
    using Jaltelio.DST.Framework.Activities;
    using Jaltelio.DST.Framework.Activities.ViewModels;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Presentation.ViewModels.Dialog;
    using System;
    using System.Threading.Tasks;

    [Export(ComponentLifeStyle.Transient)]
    public class ActivityHostDialogViewModel : DialogViewModelBase<ActivityUsage>
    {
        private ActivityViewModel activityViewModel;

        public override string Title
        {
            get
            {
                return this.Model.Caption;
            }
        }

        public override bool HasButtons
        {
            get
            {
                // The dialog shows no buttons of its own, so it closes through the activity's
                // CloseRequested event or a close that CanCloseAsync allows.
                return false;
            }
        }

        public ActivityViewModel ActivityViewModel
        {
            get
            {
                return this.activityViewModel;
            }
            private set
            {
                this.SetPropertyBackingField(ref this.activityViewModel, value);
            }
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            var deviceViewModel = this.FindAncestorViewModelOfType<DeviceWorkspaceAreaViewModel>();
            var device = deviceViewModel.Model;

            var activityViewModel = (ActivityViewModel)this.GetViewModelFactory(this.Model.ActivityDefinition.ViewModelType).CreateViewModel(this.Model);
            await activityViewModel.SetupAsync(device);

            // Subscribing before ActivateAsync lets a close request raised during activation
            // already reach this dialog.
            activityViewModel.CloseRequested += this.HandleCloseRequested;

            await activityViewModel.ActivateAsync();

            // The property is assigned last, so bindings see the activity only after setup and
            // activation have completed.
            this.ActivityViewModel = activityViewModel;
        }

        public override async Task<bool> CanCloseAsync()
        {
            if (!await base.CanCloseAsync())
            {
                return false;
            }

            // The activity is asked only after the base dialog agrees, and ActivityViewModel is
            // read here, so OnReadyAsync must already have assigned it.
            return await this.ActivityViewModel.CanCloseAsync();
        }

        private void HandleCloseRequested(object sender, EventArgs e)
        {
            this.RaiseClose(true);
        }
    }
}
