/*
 * Hosts an activity as a page on the workspace area stack, using the same creation order as the
 * dialog host but during initialization: find the device area, create the activity through its
 * factory, set it up with the device, subscribe to CloseRequested, activate it, and publish it.
 * The area forwards menu configuration to the activity. When popped, it asks whether the activity
 * can be left before inactivating it. Because ShouldDisposeWhenPopped returns true, the area's
 * disposal also detaches from and disposes the activity. A close request from the activity pops
 * this area.
 */
namespace Jaltelio.DST.Application.ViewModels
{
    using Jaltelio.DST.Framework.Activities;
    using Jaltelio.DST.Framework.Activities.ViewModels;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Presentation.ViewModels;
    using System;
    using System.Threading.Tasks;

    [Export(ComponentLifeStyle.Transient)]
    public class ActivityHostWorkspaceAreaViewModel : WorkspaceAreaViewModel<ActivityUsage>
    {
        private ActivityViewModel? activityViewModel;

        public override string Caption
        {
            get
            {
                // The caption is the activity definition's localized title, while SubCaption shows
                // the usage's own caption.
                return this.Strings.Get(this.Model.ActivityDefinition.TitleStringId);
            }
        }

        public override string SubCaption
        {
            get
            {
                return this.Model.Caption;
            }
        }

        public override bool ShouldDisposeWhenPopped
        {
            get
            {
                return true;
            }
        }

        public ActivityViewModel? ActivityViewModel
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

        protected override void OnDispose()
        {
            base.OnDispose();

            // ActivityViewModel stays null if OnInitializeAsync never reached its last step, so
            // disposal then has nothing to release.
            if (this.ActivityViewModel != null)
            {
                this.ActivityViewModel.CloseRequested -= this.HandleCloseRequested;
                this.ActivityViewModel.Dispose();
            }
        }

        protected override async Task OnInitializeAsync()
        {
            await base.OnInitializeAsync();

            var deviceViewModel = this.FindAncestorViewModelOfType<DeviceWorkspaceAreaViewModel>();
            var device = deviceViewModel.Model;

            var activityViewModel = (ActivityViewModel)this.GetViewModelFactory(this.Model.ActivityDefinition.ViewModelType).CreateViewModel(this.Model);
            await activityViewModel.SetupAsync(device);

            activityViewModel.CloseRequested += this.HandleCloseRequested;

            await activityViewModel.ActivateAsync();

            this.ActivityViewModel = activityViewModel;
        }

        protected override async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
        {
            await base.OnConfigureMenuAsync(menuBuilder);

            // ActivityViewModel is read without a null check, so menu configuration relies on
            // initialization having completed.
            await this.ActivityViewModel.ConfigureMenuAsync(menuBuilder);
        }

        protected override async Task<bool> OnInactivatedAsync(bool isPopped)
        {
            await base.OnInactivatedAsync(isPopped);

            // When the area is only covered by another area rather than popped, the activity stays
            // active and the change is allowed.
            if (!isPopped)
            {
                return true;
            }

            var canLeave = await this.ActivityViewModel.TryLeaveAsync();
            if (!canLeave)
            {
                // If the activity refuses to be left, false keeps the area, and the activity is
                // not inactivated.
                return false;
            }

            await this.ActivityViewModel.InactivateAsync();

            return true;
        }

        private void HandleCloseRequested(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop finishes.
            this.WorkspaceAreaViewModelManager.PopWorkspaceAreaViewModelAsync(false);
        }
    }
}
