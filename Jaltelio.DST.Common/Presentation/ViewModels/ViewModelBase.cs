/*
 * Base for view models created through the container as a tree. CreateChildViewModel resolves a
 * type and, in its activation callback, sets the model and the parent and records the child. The
 * post-activation callback then subscribes to the model, registers drop handlers and calls
 * OnCreated, and after a yield it runs OnReadyAsync and sets up the automation context.
 * IsReadyAsync completes even when that step fails. View services and the UI dispatcher come from
 * this object when it has them, and otherwise from the parent chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewServices;

namespace Jaltelio.DST.Presentation.ViewModels
{
    /// <summary>
    /// Represents the base implementation of <see cref="IViewModel"/>.
    /// Life cycle: imports, model and parent, set-up callback, <see cref="OnSubscribeToModel"/>, <see cref="OnCreated"/>,
    /// then (later) <see cref="OnReadyAsync"/> and the automation context.
    /// </summary>
    public abstract class ViewModelBase : ObservableBase, IViewModel, IPostActivationCallback
    {
        #region Fields

        /// <summary>
        /// Optional imports, so each may stay null. GetViewServices then asks the parent, Strings
        /// returns raw keys, and no automation context is set up.
        /// </summary>
        [Import(allowDefault: true)]
        private readonly ILifetimeScope scope;

        [Import(allowDefault: true)]
        private readonly ILanguageServices languageServices;

        [Import(allowDefault: true)]
        private readonly IAutomationServices automationServices;

        /// <summary>
        /// Captures the dispatcher of the constructing thread, or null if that thread has none.
        /// GetDispatcher then falls back to the parent's dispatcher.
        /// </summary>
        private readonly Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        /// <summary>
        /// Every access takes a lock on the list, and ChildViewModels returns a copy. OnDispose can
        /// therefore dispose children while each child removes itself from this list.
        /// </summary>
        private readonly List<IViewModel> childViewModels = new List<IViewModel>();
        private readonly List<KeyValuePair<Regex, Action<string[]>>> dropHandlers = new List<KeyValuePair<Regex, Action<string[]>>>();
        /// <summary>
        /// Completed only in BecomeReadyAsync's finally block, whether or not getting ready
        /// succeeded.
        /// </summary>
        private readonly TaskCompletionSource<bool> readyCompletionSource = new TaskCompletionSource<bool>();

        private object model;
        private bool isCreated;
        /// <summary>
        /// Set while OnSubscribeToModel has run without a matching OnUnsubscribeFromModel, so the
        /// two hooks alternate.
        /// </summary>
        private bool isSubscribedToModel;

        #endregion
        #region Constructors

        protected ViewModelBase()
        {
            this.Commands = new CommandCollection();
            // The lambda reads the field on each call, so strings resolve through language
            // services imported after construction.
            this.Strings = new StringsProvider(() => this.languageServices);
        }

        #endregion
        #region Properties

        public object Model
        {
            get => this.model;
            protected set
            {
                if (Equals(this.model, value))
                {
                    return;
                }

                // Unsubscribes from the old model before replacing it. It resubscribes only once
                // the view model is created; before that, the post-activation callback does the
                // subscribing.
                this.UnsubscribeFromModel();
                this.model = value;
                this.NotifyPropertyChanged(nameof(this.Model));

                if (this.isCreated)
                {
                    this.SubscribeToModel();
                }
            }
        }

        public IViewModel ParentViewModel { get; private set; }

        public IEnumerable<IViewModel> ChildViewModels
        {
            get
            {
                lock (this.childViewModels)
                {
                    return this.childViewModels.ToArray();
                }
            }
        }

        public Task IsReadyAsync => this.readyCompletionSource.Task;

        public CommandCollection Commands { get; }

        public StringsProvider Strings { get; }

        public AutomationContext AutomationContext { get; private set; }

        protected IDialogServices DialogServices => this.GetViewServices<IDialogServices>();

        protected IDispatcherServices DispatcherServices => this.GetViewServices<IDispatcherServices>();

        #endregion
        #region Methods

        public TViewServices GetViewServices<TViewServices>() where TViewServices : class
        {
            // Without its own container scope, the view model asks its parent, going up the tree.
            // The result is null if no ancestor has a scope.
            if (this.scope == null)
            {
                return this.ParentViewModel?.GetViewServices<TViewServices>();
            }

            return this.scope.ResolveOptional<TViewServices>();
        }

        /// <summary>
        /// Hands dropped files to the first registered drop handler whose pattern all file paths match.
        /// </summary>
        /// <returns>True if a handler took the files.</returns>
        public bool HandleDrop(string[] filePaths)
        {
            // An empty drop never matches. Handlers are tried in registration order, and one
            // applies only when every path matches its pattern. With patterns \.csv$ and then .*,
            // dropping a.csv and b.txt skips the first and goes to the second.
            var handler = this.dropHandlers.FirstOrDefault(h => filePaths.Length > 0 && filePaths.All(p => h.Key.IsMatch(p))).Value;
            handler?.Invoke(filePaths);

            return handler != null;
        }

        protected IViewModelFactory<TViewModel> GetViewModelFactory<TViewModel>() where TViewModel : class, IViewModel
        {
            return new ViewModelFactory<TViewModel>(this);
        }

        protected IViewModelFactory GetViewModelFactory(Type viewModelType)
        {
            return new ViewModelFactory(this, viewModelType);
        }

        protected ISynchronizableViewModelCollectionFactory<TViewModel> GetSynchronizableViewModelCollectionFactory<TViewModel>() where TViewModel : ViewModelBase
        {
            return new SynchronizableViewModelCollectionFactory<TViewModel>(this);
        }

        protected StringProxy CreateStringProxy(string stringId, params object[] args)
        {
            // Null when no language services were imported.
            return this.languageServices?.CreateProxy(stringId, args);
        }

        protected void RegisterDropHandler(string filePathPattern, Action<string[]> onDrop)
        {
            // Matches are case-insensitive and may occur anywhere in the path unless the pattern
            // is anchored.
            this.dropHandlers.Add(new KeyValuePair<Regex, Action<string[]>>(new Regex(filePathPattern, RegexOptions.IgnoreCase), onDrop));
        }

        /// <summary>
        /// Fire-and-forget form: because the caller cannot await an async void, exceptions are
        /// logged here instead.
        /// </summary>
        protected async void InvokeOnUIThread(Action action)
        {
            try
            {
                await this.InvokeOnUIThreadAsync(action);
            }
            catch (Exception e)
            {
                this.LogError(e);
            }
        }

        protected async void InvokeOnUIThread(Func<Task> operation)
        {
            try
            {
                await this.InvokeOnUIThreadAsync(operation);
            }
            catch (Exception e)
            {
                this.LogError(e);
            }
        }

        protected Task InvokeOnUIThreadAsync(Action action)
        {
            return this.InvokeOnUIThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        protected async Task InvokeOnUIThreadAsync(Func<Task> operation)
        {
            var dispatcher = this.GetDispatcher();
            // Runs inline when there is no dispatcher or the caller is already on the dispatcher's
            // thread. The operation then runs synchronously up to its first await.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                await operation();
                return;
            }

            // Carries the operation's task, or its synchronous exception, from the UI thread back
            // to this method.
            var started = new TaskCompletionSource<Task>();
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    started.SetResult(operation());
                }
                catch (Exception e)
                {
                    started.SetException(e);
                }
            }));

            // The outer await waits for the UI thread to start the operation and the inner one for
            // its task, so exceptions from the operation surface here.
            await await started.Task;
        }

        protected void LogDebug(string message) => ILoggableExtensions.LogDebug(this, message);

        protected void LogWarning(string message) => ILoggableExtensions.LogWarning(this, message);

        #endregion
        #region To Override

        protected virtual void OnCreated()
        {
        }

        protected virtual Task OnReadyAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnSubscribeToModel()
        {
        }

        protected virtual void OnUnsubscribeFromModel()
        {
        }

        protected virtual void OnRegisterDropHandlers()
        {
        }

        /// <summary>
        /// Gets the path of the automation context of this view model; null for none.
        /// </summary>
        protected virtual Task<string> GetAutomationContextPathAsync()
        {
            return Task.FromResult<string>(null);
        }

        protected virtual Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the model subscription, then disposes the automation context and each child. Each
        /// child removes itself through RemoveChildViewModel while the copy is being iterated.
        /// Finally it disposes the commands and detaches from the parent.
        /// </summary>
        protected override void OnDispose()
        {
            this.UnsubscribeFromModel();
            this.AutomationContext?.Dispose();

            foreach (var childViewModel in this.ChildViewModels)
            {
                childViewModel.Dispose();
            }

            this.Commands.Dispose();
            (this.ParentViewModel as ViewModelBase)?.RemoveChildViewModel(this);

            base.OnDispose();
        }

        #endregion
        #region Internal

        /// <summary>
        /// Creates a child view model: resolved from the container (imports), given model and parent, then set up.
        /// </summary>
        internal IViewModel CreateChildViewModel(Type viewModelType, object model, Action<object> setup)
        {
            // Requires this view model's container scope. The callback writes the model field
            // directly, not through the Model setter, so no notification and no subscription
            // happen here.
            return (IViewModel)this.scope.Resolve(viewModelType, viewModel =>
            {
                if (viewModel is ViewModelBase viewModelBase)
                {
                    viewModelBase.model = model;
                    viewModelBase.ParentViewModel = this;

                    lock (this.childViewModels)
                    {
                        this.childViewModels.Add(viewModelBase);
                    }
                }

                // Runs for any resolved type. For a ViewModelBase, it runs after the model and the
                // parent are set.
                setup?.Invoke(viewModel);
            });
        }

        internal Task DispatchAsync(Action action) => this.InvokeOnUIThreadAsync(action);

        #endregion
        #region Helpers

        /// <summary>
        /// Runs only once per instance, so a repeated activation does not subscribe again or re-run
        /// OnCreated.
        /// </summary>
        void IPostActivationCallback.Invoke(object instance)
        {
            if (this.isCreated)
            {
                return;
            }

            this.isCreated = true;
            this.SubscribeToModel();
            this.OnRegisterDropHandlers();
            this.OnCreated();

            // Not awaited, because BecomeReadyAsync logs its own errors.
            _ = this.BecomeReadyAsync();
        }

        private async Task BecomeReadyAsync()
        {
            try
            {
                // Yields so the rest runs after the activation call returns. A view model disposed
                // in between never runs OnReadyAsync, but IsReadyAsync still completes.
                await Task.Yield();

                if (this.IsDisposed)
                {
                    return;
                }

                await this.OnReadyAsync();
                await this.SetupAutomationContextAsync();
            }
            catch (Exception e)
            {
                this.LogError(e, $"Unable to get \"{this.GetType().Name}\" ready. Reason: {e.Message}");
            }
            finally
            {
                this.readyCompletionSource.TrySetResult(true);
            }
        }

        private async Task SetupAutomationContextAsync()
        {
            if (this.automationServices == null)
            {
                return;
            }

            var path = await this.GetAutomationContextPathAsync();
            // No context is defined when there is no path or when the view model was disposed
            // during the await.
            if (path == null || this.IsDisposed)
            {
                return;
            }

            var context = this.automationServices.DefineContext(path);
            this.AutomationContext = context;

            // After AsReflected and the override, a named command from Commands is added only
            // where the context has no command of that name yet.
            context.AsReflected(this);
            await this.OnSetupAutomationContextAsync(context);

            foreach (var command in this.Commands)
            {
                if (command.Name != null && context.GetCommand(command.Name) == null)
                {
                    context.WithCommand(command);
                }
            }
        }

        private void SubscribeToModel()
        {
            // A null model is never subscribed, and a second call while subscribed does nothing.
            if (this.model == null || this.isSubscribedToModel)
            {
                return;
            }

            this.isSubscribedToModel = true;
            this.OnSubscribeToModel();
        }

        private void UnsubscribeFromModel()
        {
            if (!this.isSubscribedToModel)
            {
                return;
            }

            this.isSubscribedToModel = false;
            this.OnUnsubscribeFromModel();
        }

        private void RemoveChildViewModel(IViewModel childViewModel)
        {
            lock (this.childViewModels)
            {
                this.childViewModels.Remove(childViewModel);
            }
        }

        private Dispatcher GetDispatcher()
        {
            // Walks up the parent chain to the first view model that captured a dispatcher, or
            // returns null if none did.
            return this.dispatcher ?? (this.ParentViewModel as ViewModelBase)?.GetDispatcher();
        }

        #endregion
    }
}
