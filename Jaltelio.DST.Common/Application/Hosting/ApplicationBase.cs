/*
 * Base for an application's start-up and shutdown. Initialize sets up logging first, then builds
 * the Autofac container from OnSetupContainerBuilder and fills the application's own imports. It
 * then runs the OnInitialize and OnWork hooks to completion on the calling thread before it
 * returns. Any failure there is logged, written to the console, and ends the host with exit code
 * 1. Uninitialize cancels the shared CancellationToken and then disposes the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Autofac.Core;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Application.Environment;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Application.Hosting
{
    public abstract class ApplicationBase : IApplication, ILoggable
    {
        /// <summary>
        /// Cancelled by Uninitialize; CancellationToken hands out its token so that long-running
        /// work can stop when the application shuts down.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        protected ApplicationBase(string appName) => this.AppName = appName;

        public string AppName { get; }

        public IContainer Container { get; private set; }

        public IApplicationHost Host { get; private set; }

        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        protected IEnvironmentServices EnvironmentServices { get; private set; }

        public bool Initialize(IApplicationHost host)
        {
            // Must be set before the container is built, because OnSetupContainerBuilder registers
            // this value as IApplicationHost.
            this.Host = host;

            var loggerProviders = new List<ILoggerProvider>();
            // Logging is set up outside the try block, so a failure while building the container
            // can still be logged.
            CreateLoggerProviders(loggerProviders);
            LogManager.Initialize(loggerProviders);

            try
            {
                var builder = new ContainerBuilder();
                OnSetupContainerBuilder(builder);
                this.Container = builder.Build();

                // The application is not created by the container: fill its own imports.
                new ComponentActivator(() => this.Container).Activate(this.Container, this, Enumerable.Empty<Parameter>());

                // Optional service: when no IAppDataServices is registered, the name is simply not
                // passed on.
                if (this.Container.TryResolve<IAppDataServices>(out var appDataServices))
                    appDataServices.AppName = this.AppName;

                // Resolve rather than TryResolve, so a missing IEnvironmentServices registration
                // makes initialization fail.
                this.EnvironmentServices = this.Container.Resolve<IEnvironmentServices>();

                // Everything must be ready before the main window is created.
                RunToCompletion(OnInitialize);
                // OnWork starts only after the task of OnInitialize has finished, so it can rely
                // on what OnInitialize set up.
                RunToCompletion(OnWork);

                this.LogInfo($"Application \"{this.AppName}\" initialized.");
                return true;
            }
            catch (Exception e)
            {
                this.LogError(e, $"Failed to initialize the application. Reason: {e.Message}");
                Console.WriteLine(e);
                // Exit code 1 signals the failed start to the host; returning false reports it to
                // the caller.
                host.ForceShutdown(1);
                return false;
            }
        }

        public void Uninitialize()
        {
            // Cancelled before disposal, so work watching CancellationToken is told to stop before
            // the container's services are disposed.
            cancellationTokenSource.Cancel();
            // Null-conditional because Initialize may have failed before the container was built.
            this.Container?.Dispose();
            this.LogInfo($"Application \"{this.AppName}\" uninitialized.");
        }

        public void HandleException(Exception exception)
        {
            this.LogError(exception, $"Unhandled exception: {exception.Message}");
        }

        public abstract object CreateMainWindow();

        protected virtual void CreateLoggerProviders(List<ILoggerProvider> loggerProviders)
        {
            // The support page exports the application logs from this folder.
            loggerProviders.Add(new FileLoggerProvider($@"C:\Temp\logs\{this.AppName}"));
        }

        protected virtual void OnSetupContainerBuilder(ContainerBuilder builder)
        {
            // Overrides should call this base so that IApplication and IApplicationHost stay
            // resolvable.
            builder.RegisterInstance(this).As<IApplication>();
            builder.RegisterInstance(this.Host).As<IApplicationHost>();
        }

        protected virtual Task OnInitialize()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnWork()
        {
            return Task.CompletedTask;
        }

        // Waits for the work while the dispatcher of this thread (if it has one) keeps running: the work resumes on it.
        private static void RunToCompletion(Func<Task> work)
        {
            // Captured before starting the work: a thread with a dispatcher must keep pumping it,
            // or continuations posted back to it would never run and waiting would block forever.
            var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            var task = work();
            if (dispatcher == null)
            {
                // No dispatcher on this thread, so blocking directly is enough.
                task.GetAwaiter().GetResult();
                return;
            }

            var frame = new DispatcherFrame();
            // Whatever the task's outcome, a thread-pool continuation posts a message that ends
            // the frame; TaskScheduler.Default keeps that continuation off the current thread.
            task.ContinueWith(_ => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false)), TaskScheduler.Default);

            // Pumps messages until the frame's Continue turns false, so awaited continuations of
            // the work can run on this thread meanwhile.
            Dispatcher.PushFrame(frame);
            // The task has finished here; GetResult rethrows its exception unwrapped, and
            // Initialize then catches it.
            task.GetAwaiter().GetResult();
        }
    }
}
