/*
 * Hosts an IApplication inside a WPF Application. On startup it hooks unhandled dispatcher
 * exceptions and lets the application initialize. It then merges resource dictionaries from every
 * registered provider, and finally creates and shows the main window. On exit the application is
 * uninitialized before the base handler raises Exit, and Exit completes the task that
 * ForceShutdown returns.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Application.Hosting
{
    public class WindowsApplicationHost : System.Windows.Application, IApplicationHost, ILoggable
    {
        private readonly TaskCompletionSource<object> exitCompletionSource = new TaskCompletionSource<object>();

        public WindowsApplicationHost(IApplication application) => this.Application = application;

        public IApplication Application { get; set; }

        public Task ForceShutdown(int exitCode)
        {
            // Shutdown is queued on the dispatcher, so this can be called from any thread. The
            // returned task completes only when the Exit event fires.
            this.Dispatcher.InvokeAsync(() => Shutdown(exitCode));
            return exitCompletionSource.Task;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            this.DispatcherUnhandledException += OnUnhandledException;

            this.Exit += (sender, args) => exitCompletionSource.SetResult(null);

            // If initialization returns false, startup stops here: no resources are merged and no
            // main window is created.
            if (!this.Application.Initialize(this))
                return;

            // Resources are merged before the window is created so the window's XAML can resolve
            // them.
            MergeResourceDictionaries();

            MainWindow = (Window)this.Application.CreateMainWindow();
            MainWindow?.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.Application.Uninitialize();
            base.OnExit(e);
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.Application.HandleException(e.Exception);
            // Marking the exception handled keeps the dispatcher, and so the application, running
            // after IApplication has dealt with it.
            e.Handled = true;

            Console.WriteLine(e.Exception);
        }

        [DebuggerStepThrough]
        private void MergeResourceDictionaries()
        {
            var resourceDictionaryProviders = this.Application.Container.Resolve<IResourceDictionaryProvider[]>();
            // Providers are ordered by priority, and this order becomes the load order. The order
            // matters because each dictionary can see only those loaded before it.
            resourceDictionaryProviders.SortBy(p => p.GetPriority(), true);

            var uris = resourceDictionaryProviders.SelectMany(p => p.GetResourceDictionaryUris()).ToArray();
            foreach (var uri in uris)
            {
                try
                {
                    // Cannot add the resource dictionary directly to the merged dictionaries because it may
                    // reference other merged dictionaries which must be resolved later.
                    LoadResourceDictionary(uri);
                    this.LogDebug($"Loaded resource dictionary from: {uri}.");
                }
                catch (Exception exc)
                {
                    // A dictionary that fails to load is logged and skipped, and the rest still
                    // load.
                    this.LogError($"Failed to load resource dictionary from URI: {uri}. Reason:\n  {exc.GetMessagesFromHierarchyAsString("\n   ")}");
                }
            }
        }

        [DebuggerStepThrough]
        private void LoadResourceDictionary(Uri uri)
        {
            var dictionary = new ResourceDictionary();

            // The new dictionary takes the already merged dictionaries as its own merged ones
            // before Source starts loading. This lets its resources refer to those loaded earlier.
            foreach (var mergedDictionary in this.Resources.MergedDictionaries)
                dictionary.MergedDictionaries.Add(mergedDictionary);

            dictionary.Source = uri;
            this.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
