/*
 * Builds a tree of view models mirroring a product layout, one per container, with a child created
 * recursively for each nested container. SetupAsync must run before ActivateAsync or
 * InactivateAsync. It checks help availability, creates either an embedded activity (InPlace) or a
 * launch button (Page or Dialog) for a container with a usage, then sets up the children in order.
 * Activation and inactivation walk the children first and then the container's own embedded
 * activity. Margin and Padding strings are converted to Thickness values, with a zero fallback.
 */
namespace Jaltelio.DST.Application.ViewModels
{
    using Jaltelio.DST.Commands;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Activities;
    using Jaltelio.DST.Framework.Activities.ViewModels;
    using Jaltelio.DST.Framework.UI.ViewModels;
    using Jaltelio.DST.Help;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Presentation.ViewModels;
    using Jaltelio.DST.Utilities;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Thickness = System.Windows.Thickness;
    using ThicknessConverter = System.Windows.ThicknessConverter;

    [Export(ComponentLifeStyle.Transient)]
    public class ProductLayoutContainerViewModel : ViewModelBase<IProductLayoutContainer>
    {
        [Import(required: true)]
        private readonly IHelpServices helpServices = null!;

        private readonly List<ProductLayoutContainerViewModel> childContainersViewModels = new List<ProductLayoutContainerViewModel>();

        private HelpInfo? helpInfo;

        public ProductLayoutContainerViewModel()
        {
            this.LoadHelpCommand = this.Commands.CreateAsyncCommand("load-help", this.LoadHelpAsync);
        }

        public string Caption
        {
            get
            {
                return this.Model.Caption;
            }
        }

        public bool IsPanel
        {
            get
            {
                return this.Model.IsPanel;
            }
        }

        public object Margin
        {
            get
            {
                // The value is returned as object holding a Thickness. For example, "4,2" gives
                // left and right 4 and top and bottom 2.
                return this.ConvertThickness(this.Model.Margin);
            }
        }

        public object Padding
        {
            get
            {
                return this.ConvertThickness(this.Model.Padding);
            }
        }

        public IEnumerable<ProductLayoutContainerViewModel> ChildContainersViewModels
        {
            get
            {
                return this.childContainersViewModels;
            }
        }

        public ActivityViewModel? ActivityViewModel { get; private set; }

        public ActivityUsageViewModel? ActivityUsageViewModel { get; private set; }

        public AlertsViewModel? AlertsViewModel { get; private set; }

        public IDevice Device
        {
            get
            {
                // This lookup walks the ancestors on every read without caching, so it needs an
                // enclosing device workspace area to be found.
                var deviceViewModel = this.FindAncestorViewModelOfType<DeviceWorkspaceAreaViewModel>();
                return deviceViewModel.Model;
            }
        }

        public bool HasHelp { get; private set; }

        public ICommand LoadHelpCommand { get; }

        public HelpInfo? HelpInfo
        {
            get
            {
                return this.helpInfo;
            }
            set
            {
                this.SetPropertyBackingField(ref this.helpInfo, value);
            }
        }

        protected override void OnCreated()
        {
            base.OnCreated();

            // The alerts are created for the device found through the ancestors, so that device
            // area must already be reachable when the view model is created.
            this.AlertsViewModel = this.GetViewModelFactory<AlertsViewModel>().CreateViewModel(this.Device);
            this.AlertsViewModel.EnabledAlerts = this.Model.EnabledAlerts;
        }

        private async Task LoadHelpAsync()
        {
            // Help is looked up by the product's meta id and the activity definition's help
            // content, and this method reads Model.ActivityUsage without a null check.
            this.HelpInfo = await this.helpServices.LoadHelpAsync(this.Device.Product.Meta.Id, this.Model.ActivityUsage.ActivityDefinition.HelpContent);
        }

        public async Task SetupAsync()
        {
            if (this.Model.ActivityUsage != null)
            {
                // HasHelp is computed only for containers that carry a usage, and all others keep
                // false.
                this.HasHelp = this.helpServices.HasHelp(this.Device.Product.Meta.Id, this.Model.ActivityUsage.ActivityDefinition.HelpContent);

                // InPlace embeds a live activity that is created and activated during setup. Page
                // and Dialog get only a button view model, and any other mode leaves both null.
                switch (this.Model.ActivityUsage.Mode)
                {
                    case ActivityMode.InPlace:
                        this.ActivityViewModel = await this.CreateActivityViewModelAsync(this.Model.ActivityUsage);
                        break;
                    case ActivityMode.Page:
                    case ActivityMode.Dialog:
                        this.ActivityUsageViewModel = await this.CreateActivityUsageViewModelAsync(this.Model.ActivityUsage);
                        break;
                }
            }

            foreach (var childContainer in this.Model.Containers)
            {
                var childContainerViewModel = this.GetViewModelFactory<ProductLayoutContainerViewModel>().CreateViewModel(childContainer);
                // Children are set up one after another, and each is added only after its own
                // setup has finished.
                await childContainerViewModel.SetupAsync();
                this.childContainersViewModels.Add(childContainerViewModel);
            }
        }

        public async Task ActivateAsync()
        {
            // Children are activated before the container's own activity. An InPlace activity was
            // already activated once in CreateActivityViewModelAsync and is activated again here.
            foreach (var childContainerViewModel in this.childContainersViewModels)
            {
                await childContainerViewModel.ActivateAsync();
            }

            if (this.ActivityViewModel != null)
            {
                await this.ActivityViewModel.ActivateAsync();
            }
        }

        public async Task<bool> InactivateAsync(bool isPopped)
        {
            foreach (var childContainerViewModel in this.childContainersViewModels)
            {
                var success = await childContainerViewModel.InactivateAsync(isPopped);
                if (!success)
                {
                    // The first refusal stops the walk. For example, with children A, B and C
                    // where B refuses, A is already inactivated while C and this container's
                    // activity are left untouched.
                    return false;
                }
            }

            if (this.ActivityViewModel != null)
            {
                if (isPopped)
                {
                    // The leave check happens only when the page is popped, matching the workspace
                    // area host. A plain covering inactivates the activity without asking.
                    var canLeave = await this.ActivityViewModel.TryLeaveAsync();
                    if (!canLeave)
                    {
                        return false;
                    }
                }

                await this.ActivityViewModel.InactivateAsync();
            }

            return true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // The children are disposed first, then the embedded activity and the button view
            // model, whichever of them exists.
            DisposeHelper.DisposeMany(this.childContainersViewModels);
            this.ActivityViewModel?.Dispose();
            this.ActivityUsageViewModel?.Dispose();
        }

        private async Task<ActivityViewModel> CreateActivityViewModelAsync(ActivityUsage activityUsage)
        {
            var activityViewModel = (ActivityViewModel)this.GetViewModelFactory(activityUsage.ActivityDefinition.ViewModelType).CreateViewModel(activityUsage);
            await activityViewModel.SetupAsync(this.Device);
            await activityViewModel.ActivateAsync();
            return activityViewModel;
        }

        private async Task<ActivityUsageViewModel> CreateActivityUsageViewModelAsync(ActivityUsage activityUsage)
        {
            // Setup is passed as the factory's callback so the button view model is given this
            // container's device.
            return this.GetViewModelFactory<ActivityUsageViewModel>().CreateViewModel(activityUsage, vm => vm.Setup(this.Device));
        }

        private object ConvertThickness(string str, [CallerMemberName] string? propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                // An empty or whitespace value quietly means no spacing, with nothing logged.
                return new Thickness(0);
            }

            try
            {
                var converter = new ThicknessConverter();
                return converter.ConvertFrom(str);
            }
            catch
            {
                // CallerMemberName supplies "Margin" or "Padding", which is lower-cased for the
                // message. An unparsable value is logged with the container caption and product
                // title, and then falls back to zero.
                this.LogError($"Invalid {propertyName!.ToLower()} specified for container: \"{this.Caption}\" in layout for product: \"{this.Device.Product.Meta.Title}\".");
                return new Thickness(0);
            }
        }
    }
}
