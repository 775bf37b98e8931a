using System.Threading.Tasks;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Forms;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Automation;

namespace Jaltelio.DST.Application.ViewModels
{
    /// <summary>
    /// ViewModel implementation of <see cref="IWorkspaceAreaViewModel"/>.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    public abstract class WorkspaceAreaViewModel<TModel> : FormViewModelBase<TModel>, IWorkspaceAreaViewModel
        where TModel : class
    {
        #region Fields

        WorkspaceAreaMenuViewModel menuViewModel;
        /// <summary>
        /// Initialization and menu setup run only on the first SetActiveAsync call. Later
        /// activations skip both.
        /// </summary>
        bool isFirstActivation = true;
        [Import(AllowDefault = true)]
        private readonly IWorkspaceAreaViewModelManager workspaceAreaViewModelManager;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public abstract string Caption { get; }

        /// <summary>
        /// Gets the sub caption.
        /// </summary>
        public virtual string SubCaption
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the menu view model.
        /// </summary>
        public WorkspaceAreaMenuViewModel MenuViewModel
        {
            get { return this.menuViewModel; }
            private set { this.SetPropertyBackingField(ref this.menuViewModel, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the worksapce area is active.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the workspace area should be disposed when popped from the workspace.
        /// </summary>
        public virtual bool ShouldDisposeWhenPopped
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the workspace area view model manager.
        /// </summary>
        protected IWorkspaceAreaViewModelManager WorkspaceAreaViewModelManager
        {
            get { return this.workspaceAreaViewModelManager; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the workspace area active.
        /// </summary>
        public async Task SetActiveAsync()
        {
            // Activate.
            IsActive = true;

            // Initialize first activation.
            if (this.isFirstActivation)
            {
                // Clear first activation flag.
                this.isFirstActivation = false;

                // Initialize.
                await this.OnInitializeAsync();

                // Menu
                await this.SetupMenuAsync();
            }

            // Logged after first-time initialization, so a failure in OnInitializeAsync or
            // SetupMenuAsync ends the call before this line.
            this.LogDebug($"Workspace area \"{this.Caption}\" activated.");

            // Signal.
            await this.OnActivatedAsync();

            // Update visuals.
            this.NotifyPropertyChanged("IsActive");
        }

        /// <summary>
        /// Sets the workspace area inactive.
        /// </summary>
        /// <param name="isPopped">Value indicating whether the workspace area is popped.</param>
        ///<returns>A <see cref="Task{T}"/> that represents the asynchronous operation.</returns>
        public async Task<bool> SetInactiveAsync(bool isPopped)
        {
            // Inactivate.
            IsActive = false;

            // Check whether to inactivate.
            if (!await this.OnInactivatedAsync(isPopped))
            {
                // Refused: stays active.
                IsActive = true;
                // On refusal nothing is logged and the menu is left as it is.
                return false;
            }

            // Log.
            this.LogDebug($"Workspace area \"{this.Caption}\" inactivated.");

            // Inactivate menu.
            if (this.MenuViewModel != null)
            {
                // The menu is closed so it does not stay open over an area that is no longer
                // active.
                this.MenuViewModel.IsOpen = false;
            }

            // Signal.
            return true;
        }

        /// <summary>
        /// Sets up the menu asynchronous.
        /// </summary>
        protected async Task SetupMenuAsync()
        {
            // Dispose existing.
            this.MenuViewModel?.Dispose();

            // Create new.
            this.MenuViewModel = await this.CreateMenuViewModelAsync();

            // The automation context may have been set up before the menu existed.
            this.AddMenuCommands(this.AutomationContext);
        }

        /// <summary>
        /// Called when as the workspace area is activated.
        /// </summary>
        protected virtual async Task OnActivatedAsync()
        {
        }

        /// <summary>
        /// Called when as the workspace area is inactivated
        /// </summary>
        /// <param name="isPopped">Value indicating whether the worksapce area is popped.</param>
        /// <returns>true if inactivated, otherwise false.</returns>
        protected virtual async Task<bool> OnInactivatedAsync(bool isPopped)
        {
            return true; // Indicates that the process is completed.
        }

        /// <summary>
        /// Called when the workspace is initialized asynchronous.
        /// </summary>
        protected virtual Task OnInitializeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates the menu view model asynchronously.
        /// </summary>
        protected virtual async Task<WorkspaceAreaMenuViewModel> CreateMenuViewModelAsync()
        {
            // Create.
            var menuViewModel = this.GetViewModelFactory<WorkspaceAreaMenuViewModel>().CreateViewModel();

            // Configure.
            await this.OnConfigureMenuAsync(menuViewModel);

            // Add debug entries if developer mode is enabled (to ease automation titor debugging)
            if (Jaltelio.DST.Settings.SettingsRoot<Jaltelio.DST.Framework.ApplicationSettings>.@_.IsDeveloperModeEnabled)
            {
                // The path is read once, when the menu is built. The menu entry prints that
                // captured value until the menu is rebuilt.
                var contextPath = await this.GetAutomationContextPathAsync();
                if (contextPath != null)
                {
                    // These entries are added after OnConfigureMenuAsync, so they come after the
                    // area's own items.
                    menuViewModel
                        .AddCaption("Automation")
                        .AddSelectable("print-automation-context-path", null, "Print Context Path", async () =>
                        {
                            System.Console.WriteLine(contextPath);
                        });
                }
            }

            // Clean-up.
            menuViewModel.CleanUp();

            // Return.
            return menuViewModel;
        }

        /// <summary>
        /// Called when the menu should be configured.
        /// </summary>
        /// <param name="menuBuilder">The menu builder to configure.</param>
        /// <returns></returns>
        protected virtual async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
        {

        }

        /// <summary>
        /// The menu and the automation context can be created in either order. Whichever comes
        /// second registers the menu commands.
        /// </summary>
        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            // Base class
            await base.OnSetupAutomationContextAsync(context);

            // Add commands
            this.AddMenuCommands(context);
        }

        private void AddMenuCommands(AutomationContext context)
        {
            // Nothing happens until both the context and the menu exist.
            if (context == null || this.menuViewModel == null)
                return;

            // Both the menu's set-up and the context's may add them; off a UI thread the two run at once.
            lock (context)
            {
                foreach (var itemViewModel in this.menuViewModel.ItemViewModels)
                {
                    // The existing-command check lets both callers run without registering an id
                    // twice. The first command registered for an id is the one kept.
                    if (itemViewModel is WorkspaceAreaMenuSelectableViewModel selectableViewModel && context.GetCommand(selectableViewModel.Id) == null)
                    {
                        context.WithCommand(selectableViewModel.Id, selectableViewModel.SelectCommand);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// ViewModel implementation of <see cref="IWorkspaceAreaViewModel"/>.
    /// </summary>
    public abstract class WorkspaceAreaViewModel : WorkspaceAreaViewModel<object>
    {
    }
}
