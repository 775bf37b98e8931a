/*
 * Sets up and starts the desktop application. Run wraps a new instance in a Windows host. The
 * container registers a catalog built by scanning assemblies whose names begin with Jaltelio.
 * OnInitialize prepares content, user data, language, help and validation resources. OnWork
 * initializes the remaining services in sequence and publishes a global automation context.
 * CreateMainWindow resolves the main window, which that context's close command later shuts.
 * Error-level log entries are also copied into the event log.
 */
using Jaltelio.DST.Application.Hosting;
using Jaltelio.DST.Application.Windows;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Help;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Services.Simulation;
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Build;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Presentation.ViewServices.Automation;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services;
using System.Windows.Threading;
using Jaltelio.DST.IO;
using System.Threading.Tasks;
using Jaltelio.DST.Application.ViewModels;
using Jaltelio.DST.Ioc.Extensions;
using Autofac;

namespace Jaltelio.DST.Application
{
    public class DSTApplication : ApplicationBase
    {
        private DispatcherObject _mainWindow;

        public static void Run(string[] args)
        {
            var host = new WindowsApplicationHost(new DSTApplication());
            host.Run();
        }

        private DSTApplication()
            : base("Jaltelio DST")
        {
        }

        [Import(true)]
        private readonly ILanguageServices _languageServices;

        [Import(true)]
        private readonly IHelpServices _helpServices;

        [Import(true)]
        private readonly ISiteServices _siteServices;

        [Import(true)]
        private readonly IContentServices _contentServices;

        [Import(true)]
        private readonly IImcAPIServices _imcApiServices;

        [Import(true)]
        private readonly IProductServices _productServices;

        [Import(true)]
        private readonly IEventLogServices _eventLogServices;

        [Import(true)]
        private readonly IActivityServices _activityServices;

        [Import(true)]
        private readonly IFirmwareServices _firmwareServices;

        [Import(true)]
        private readonly IAutomationServices _automationServices;

        [Import(true)]
        private readonly IDialogAutomationServices _dialogAutomationServices;

        [Import(true)]
        private readonly ISimulationServices _simulationServices;

        [Import(true)]
        private readonly IArtifactorySoftwareService _artifactorySoftwareService;

        [Import(true)]
        private readonly IComponentValidatorServices _componentValidatorServices;

        [Import(true)]
        private readonly IApplicationServices _applicationServices;

        protected override void OnSetupContainerBuilder(Autofac.ContainerBuilder builder)
        {
            var catalogBuilder = new ComponentCatalogBuilder();
            // The pattern matches any assembly name that starts with Jaltelio. The catalog is
            // registered before the base setup runs.
            catalogBuilder.ScanApplication("^Jaltelio.*$");
            var catalog = catalogBuilder.Build();
            builder.RegisterCatalog(catalog);

            base.OnSetupContainerBuilder(builder);
        }

        protected override async Task OnInitialize()
        {
            // The content service is initialized right after the base class because each later
            // step asks it for a content directory (Languages, Help, Resources).
            await base.OnInitialize();

            _contentServices.Initialize();

            // The old folder is renamed before user-data-root is registered, so the registered
            // path finds existing data under the new name. %MyDocuments% is the same folder that
            // RenameOldUserDataRootDirectory reads through SpecialFolder.Personal.
            this.RenameOldUserDataRootDirectory();

            base.EnvironmentServices.RegisterPath("user-data-root", "%MyDocuments%\\Jaltelio DST\\");

            _languageServices.Initialize(typeof(LanguageStrings), _contentServices.GetContentDirectory("Languages"));

            _helpServices.RegisterHelpContext("default", _contentServices.GetContentDirectory("Help"));

            _componentValidatorServices.Initialize(_contentServices.GetContentDirectory("Resources"));

            _imcApiServices.Initialize();
        }

        protected override void CreateLoggerProviders(List<ILoggerProvider> loggerProviders) 
        {
            base.CreateLoggerProviders(loggerProviders);

            var customLogger = new CustomLoggerProvider((t) => new CustomLogger((level, e, metadata, message) =>
            {
                // Entries logged while _eventLogServices is still null are dropped instead of
                // throwing.
                if (this._eventLogServices == null)
                {
                    return;
                }

                // Only errors reach the event log; for example, a Warning entry returns here.
                if (level != LogLevel.Error)
                {
                    return;
                }

                // Each error becomes a system-error item stamped with the current UTC time and
                // carries the exception and metadata. The returned task is not awaited.
                this._eventLogServices.CreateItemAsync("system-error", "SystemError", DateTime.UtcNow, message, new Framework.SystemErrorEventLogItemType.Content { Exception = e, Metadata = metadata }, null, null, null);
            }));

            loggerProviders.Add(customLogger);
        }

        /// <summary>
        /// Renames old user data root directory from Valriro Service Tool to Jaltelio DST, due to client request.
        /// </summary>
        private void RenameOldUserDataRootDirectory()
        {
            try
            {
                var userRootPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var oldPath = DirectoryHelper.Get(userRootPath, "Valriro Service Tool");
                var newPath = DirectoryHelper.Get(userRootPath, "Jaltelio DST");
                // The rename happens only when the old folder exists and the new one does not, so
                // an existing new folder is never overwritten. A failure is logged and startup
                // continues.
                if (oldPath.Exists && !newPath.Exists)
                {
                    oldPath.Rename("Jaltelio DST");
                }
            }
            catch (Exception e)
            {
                this.LogError($"Failed to rename old user data directory. Reason: {e.Message}");
            }
        }

        protected override async Task OnWork()
        {
            await base.OnWork();

            // Services are awaited one at a time in this order. The global context below reads
            // from the site and firmware services, so it is defined after both are initialized.
            await _productServices.InitializeAsync();

            await _siteServices.InitializeAsync();

            await _activityServices.InitializeAsync();

            await _firmwareServices.InitializeAsync();

            await _simulationServices.InitializeAsync();

            await _automationServices.InitializeAsync();

            await _dialogAutomationServices.InitializeAsync();

            // The version is a fixed value, while site-ids and firmware-package-ids are lambdas,
            // so each read returns the current ids.
            _automationServices.DefineContext("global")
                .WithProperty("version", BuildInfo.AssemblyVersion)
                .WithProperty("site-ids", () => _siteServices.GetSites().Select(s => s.Id).ToArray())
                .WithProperty("firmware-package-ids", () => _firmwareServices.GetFirmwarePackages().Select(f => f.Id).ToArray())
                .WithCommand("close", () =>
                {
                    // Hack to close setup window upon request from toolset (since different UI Thread)
                    _mainWindow.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // The delay and the Close call run on the main window's dispatcher. The
                        // cast works because _mainWindow holds the MainWindow that
                        // CreateMainWindow set, so that method must have run first.
                        await Task.Delay(200);
                        ((Window)_mainWindow).Close();
                    }));
                });
        }

        public override object CreateMainWindow()
        {
            // ProcessRenderMode is process-wide and is set before the window is created.
            if (_applicationServices.IsSoftwareRenderingForced)
            {
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            // MainWindow is exported as a singleton, so this is the same instance the container
            // hands out as the window, dialog and dispatcher services.
            _mainWindow = this.Container.Resolve<MainWindow>();
            return _mainWindow;
        }
    }
}
