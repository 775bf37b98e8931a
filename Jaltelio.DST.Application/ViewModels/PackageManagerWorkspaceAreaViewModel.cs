/*
 * Builds the package-manager page, which groups firmware packages under one category view model
 * per product and records which device firmware usages refer to each known package. Activation
 * first clears the categories. It then rebuilds the usage map from the devices of each site
 * returned by the site service, and adds each package to the category of every product it lists as
 * compatible. While the object lives, import and removal events from the firmware service add
 * packages to categories or remove them. Packages arrive from a file dialog, dropped .dfp files or
 * a bulk download through the artifactory service. Progress, status and cancel state are written
 * through to the ancestor main window view model by the property setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;

using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.IO;
using Jaltelio.DST.Presentation;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Utilities;
using Jaltelio.DST.Application;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class PackageManagerWorkspaceAreaViewModel : WorkspaceAreaViewModel
    {
        #region Fields

        /// <summary>
        /// Exposed through ProductCategoryViewModels and reordered by Caption whenever
        /// GetOrCreateProductCategoryViewModel adds an entry; inactivation disposes and empties it.
        /// </summary>
        private readonly ObservableCollection<PackageManagerProductCategoryViewModel> _productCategoryViewModels =
            new ObservableCollection<PackageManagerProductCategoryViewModel>();
        [Import]
        private readonly IArtifactorySoftwareService _artifactorySoftwareService;
        [Import]
        private readonly IApplicationServices _applicationServices;
        [Import]
        private readonly IProductServices _productServices;
        /// <summary>
        /// Initialize subscribes to this service's events, so it relies on this import being
        /// populated before it runs.
        /// </summary>
        [Import]
        private readonly IFirmwareServices _firmwareServices;
        [Import]
        private readonly ISiteServices _siteServices;
        [Import]
        private readonly IDeviceServices _deviceServices;
        private string _progressText;
        private int _progress;
        private bool _isLoading;
        private bool _canCancel;
        /// <summary>
        /// A new source is created for each bulk download and shared with the main window view
        /// model through the Cancel setter, so whoever holds it there can cancel that download.
        /// </summary>
        private CancellationTokenSource _cancel;
        private string _statusText;
        private int _statusProgress;
        private bool _isLoadingIndicator;
        /// <summary>
        /// Maps a firmware package id to the device usages found for it; replaced on each
        /// activation, and only ids of packages known to the firmware service at that time become
        /// keys. Import and removal events do not update it.
        /// </summary>
        private Dictionary<string, List<IDeviceFirmwareUsage>> _firmwareUsagesByFirmwarePackageId = new Dictionary<string, List<IDeviceFirmwareUsage>>();
        /// <summary>
        /// Created on the first "show-products" selection and reused afterwards, so the same
        /// products page instance is pushed each time.
        /// </summary>
        private ProductsWorkspaceAreaViewModel _products;

        #endregion


        #region Construction and Destruction

        /// <summary>
        /// These subscriptions stay attached while the page is inactive, so an import then adds
        /// categories to the emptied collection; the next activation clears them again through
        /// OnInactivatedAsync.
        /// </summary>
        [Initialize]
        private void Initialize()
        {
            _firmwareServices.FirmwareImported += HandleFirmwareImported;
            _firmwareServices.FirmwareRemoved += HandleFirmwareRemoved;
        }

        protected override void OnDispose()
        {
            // Detaching here stops the firmware service from calling into a disposed view model
            // and from keeping a reference to it through the handlers.
            _firmwareServices.FirmwareImported -= HandleFirmwareImported;
            _firmwareServices.FirmwareRemoved -= HandleFirmwareRemoved;

            base.OnDispose();
        }

        #endregion


        #region Data Model Properties

        public override string Caption
        {
            get { return Strings.Get("PackageManager"); }
        }

        public IEnumerable<PackageManagerProductCategoryViewModel> ProductCategoryViewModels
        {
            get { return _productCategoryViewModels; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the usages recorded at the last activation, or an empty sequence when the id has
        /// no entry, including before any activation, since the map starts empty.
        /// </summary>
        public IEnumerable<IDeviceFirmwareUsage> GetFirmwareUsages( string firmwarePackageId )
        {
            var usages = _firmwareUsagesByFirmwarePackageId.GetValueOrDefault( firmwarePackageId );

            return usages?.AsEnumerable() ?? Array.Empty<IDeviceFirmwareUsage>();
        }

        #endregion


        #region Overrides

        protected override async Task OnActivatedAsync()
        {
            // Reset in case we're returning from another page and these weren't deactivated before we got called
            await OnInactivatedAsync( false );

            // The base activation runs only after the categories have been cleared, so the rebuild
            // below always starts from an empty collection.
            await base.OnActivatedAsync();

            var products              = _productServices.GetProductMetas()
                                                        .OrderBy( p => p.Title )
                                                        .ToArray();
            var firmwarePackages      = _firmwareServices.GetFirmwarePackages()
                                                         .ToArray();
            // ToDictionary throws if two packages report the same Id, so package ids must be
            // unique for activation to succeed.
            var firmwarePackagesById  = firmwarePackages.ToDictionary( f => f.Id );

            // A fresh map drops usages gathered on a previous activation, including those of
            // packages that have since been removed.
            _firmwareUsagesByFirmwarePackageId = new Dictionary<string, List<IDeviceFirmwareUsage>>();

            var sites = _siteServices.GetSites( includeDefault: true );

            foreach ( var site in sites )
            {
                // Sites are queried one after another, and each device query is awaited before the
                // next site starts.
                var devices = await _deviceServices.GetDevicesAsync( site.Id );

                foreach ( var device in devices )
                {
                    foreach ( var firmwareUsage in device.FirmwareUsages )
                    {
                        // Usages pointing at firmware that is not an installed package are
                        // skipped, so every key in the map is the id of a known package.
                        if ( !firmwarePackagesById.ContainsKey( firmwareUsage.FirmwareId ) ) continue;

                        // The Add below reaches the map only if the list returned here is the one
                        // stored under that id.
                        var usages = _firmwareUsagesByFirmwarePackageId.GetValueOrNew( firmwareUsage.FirmwareId );

                        usages.Add( firmwareUsage );
                    }
                }
            }

            foreach ( var product in products )
            {
                // A package that lists several products appears in each of their categories; for
                // example, one compatible with products A and B is added under both A and B.
                var packages = firmwarePackages.Where( f => f.CompatibleProductIds.Contains( product.Id ) )
                                               .ToArray();

                // Called before the package loop, so a product with no compatible packages still
                // gets an empty category.
                var productCategoryViewModel = GetOrCreateProductCategoryViewModel( product );

                foreach ( var package in packages ) productCategoryViewModel.AddFirmwarePackage( package );
            }
        }

        protected override Task<bool> OnInactivatedAsync( bool isPopped )
        {
            // Categories are disposed before the collection is cleared, and later lookups
            // therefore create fresh instances instead of reusing disposed ones.
            _productCategoryViewModels.DisposeMany();
            _productCategoryViewModels.Clear();

            return base.OnInactivatedAsync( isPopped );
        }

        protected override async Task OnConfigureMenuAsync( IMenuBuilder menuBuilder )
        {
            await base.OnConfigureMenuAsync( menuBuilder );

            menuBuilder.AddSelectable( id: "import-firmware-package",
                                       iconUri: ResourceUris.AddImage,
                                       captionStringId: "AddSoftwarePackage",
                                       onSelectedAsync: OnAddFirmwareAsync );

            menuBuilder.AddSelectable( id: "update-all-firmware-packages",
                                       iconUri: ResourceUris.AddImage,
                                       captionStringId: "DownloadLatestSwPackages",
                                       onSelectedAsync: OnDownloadAllFirmwarePackagesAsync );

            // The lazy assignment creates the products page only once, on first selection; later
            // selections push the cached instance.
            menuBuilder.AddSelectable( "show-products", ResourceUris.PackageImage, "Products",
                                       () => WorkspaceAreaViewModelManager.PushWorkspaceAreaViewModelAsync( _products ?? ( _products = GetViewModelFactory< ProductsWorkspaceAreaViewModel >().CreateViewModel() ) ) );
        }

        protected override async Task<string> GetAutomationContextPathAsync() => "package-manager-page";

        protected override void OnRegisterDropHandlers()
        {
            base.OnRegisterDropHandlers();

            // The pattern matches any dropped path ending in ".dfp", for example "C:\fw\pkg.dfp";
            // each matching drop goes to HandleFirmwarePackageDrop.
            RegisterDropHandler( @"^.*\.dfp$", HandleFirmwarePackageDrop );
        }

        #endregion


        #region Implementation

        /// <summary>
        /// The lookup scans the collection linearly. A new category is added and the whole
        /// collection is then reordered with SortBy on Caption, so the view sees caption order
        /// rather than insertion order.
        /// </summary>
        private PackageManagerProductCategoryViewModel GetOrCreateProductCategoryViewModel( IProductMeta product )
        {
            var productCategoryViewModel = _productCategoryViewModels.FirstOrDefault( vm => vm.Model == product );

            if ( productCategoryViewModel is null )
            {
                productCategoryViewModel = GetViewModelFactory< PackageManagerProductCategoryViewModel >()
                                          .CreateViewModel( product );

                _productCategoryViewModels.Add( productCategoryViewModel );

                _productCategoryViewModels.SortBy( vm => vm.Caption );
            }

            return productCategoryViewModel;
        }

        private async Task OnAddFirmwareAsync()
        {
            // Uses the standard "description|pattern" filter format, so the dialog lists only .dfp
            // files.
            var filter = "DST Firmware Packages (*.dfp)|*.dfp";

            var filePaths = await DialogServices.ShowOpenFileDialogAsync( filter: filter,
                                                                          key: "select-firmware" );

            // Only the first selected path is imported; when the dialog yields no path, the method
            // returns without importing.
            var filePath = filePaths.OrEmpty().FirstOrDefault();

            if ( filePath is null ) return;

            await ImportFirmwareAsync( filePath );
        }

        /// <summary>
        /// The setter mirrors the value onto the nearest MainWindowViewModel ancestor before
        /// raising the change notification, so the main window's controls reflect this page's
        /// operation. The properties below follow the same pattern.
        /// </summary>
        public bool CanCancel
        {
            get { return _canCancel; }
            set
            {
                _canCancel = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.CanCancel = _canCancel;
                OnPropertyChanged( nameof( CanCancel ) );
            }
        }

        /// <summary>
        /// Passes the source to the main window as TokenSource; the bulk download reads its token
        /// right after assigning it.
        /// </summary>
        public CancellationTokenSource Cancel
        {
            get { return _cancel; }
            set
            {
                _cancel = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.TokenSource = _cancel;
                OnPropertyChanged( nameof( Cancel ) );
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.ProgressText = _progressText;
                OnPropertyChanged( nameof( ProgressText ) );
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.StatusText = _statusText;
                OnPropertyChanged( nameof( StatusText ) );
            }
        }

        public int StatusProgress
        {
            get { return _statusProgress; }
            set
            {
                _statusProgress = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.StatusProgress = _statusProgress;
                OnPropertyChanged( nameof( StatusProgress ) );
            }
        }

        /// <summary>
        /// The value goes to the main window as ShowProgressBar.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.ShowProgressBar = _isLoading;
                OnPropertyChanged( nameof( IsLoading ) );
            }
        }

        /// <summary>
        /// The value goes to the main window as ShowLoadingIndicator, which single-file imports use
        /// instead of the progress bar.
        /// </summary>
        public bool IsLoadingIndicator
        {
            get { return _isLoadingIndicator; }
            set
            {
                _isLoadingIndicator = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.ShowLoadingIndicator = _isLoadingIndicator;
                OnPropertyChanged( nameof( IsLoadingIndicator ) );
            }
        }

        /// <summary>
        /// The value goes to the main window as ProgressValue; during a bulk download it is set
        /// from the Progress&lt;int&gt; callback.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;

                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>( includeCurrent: false );
                mainWindowViewModel.ProgressValue = _progress;
                OnPropertyChanged( nameof( Progress ) );
            }
        }

        private async Task OnDownloadAllFirmwarePackagesAsync()
        {
            // Progress<int> captures the synchronization context it is created on, so
            // ProgressChanged, and with it the Progress setter, runs on the thread that started
            // the download rather than inside Task.Run.
            var progress = new Progress<int>();
            progress.ProgressChanged += ( _, e ) => Progress = e;

            // The state starts as None; only Success, Failed and Canceled change the message
            // below, so any other result leaves the "downloading" text shown.
            var state           = IArtifactorySoftwareService.State.None;
            ProgressText        = Strings.Get( "DownloadingLatestSwPackages" );
            IsLoading           = true;
            CanCancel           = true;
            Cancel              = new CancellationTokenSource();
            var ct              = Cancel.Token;

            // Task.Run moves the service call off the calling thread. The service is given a
            // callback that passes each file path to the firmware service for import, along with
            // the progress reporter and the cancellation token.
            await Task.Run( async () => state = await _artifactorySoftwareService.ImportFirmwarePackageAsync( ImportFirmwarePackageAsyncFunc: async ( f ) => await _firmwareServices.ImportFirmwarePackageAsync( filePath: f ), progress: progress, ct: ct ) );

            if (state == IArtifactorySoftwareService.State.Success) ProgressText = Strings.Get( "DownloadSuccessful" );
            if (state == IArtifactorySoftwareService.State.Failed)     ProgressText = Strings.Get( "FailedDownload" );
            if (state == IArtifactorySoftwareService.State.Canceled)   ProgressText = Strings.Get( "CanceledDownload" );

            // The final message stays visible for one second before the progress bar is hidden.
            await Task.Delay( 1000 );
            IsLoading           = false;

            await SetActiveAsync();
        }


        /// <summary>
        /// Startup variant of the bulk download: it is gated by the
        /// DownloadLatestSwPackagesOnStartup setting, reports through the status properties instead
        /// of the progress bar, and passes no cancellation token.
        /// </summary>
        public async Task DownloadSoftwarePackagesAsync()
        {
            if ( !_applicationServices.DownloadLatestSwPackagesOnStartup )
            {
                this.LogInfo( message: "User has chosen to not download latest sw packages upon startup of DST." );
                return;
            }

            var progress = new Progress<int>();
            progress.ProgressChanged += ( _, e ) => StatusProgress = e;

            var state = IArtifactorySoftwareService.State.None;
            StatusText = Strings.Get( "DownloadingLatestSwPackages" );
            await Task.Run( async () => state = await _artifactorySoftwareService.ImportFirmwarePackageAsync( ImportFirmwarePackageAsyncFunc: async ( f ) => await _firmwareServices.ImportFirmwarePackageAsync( filePath: f ), progress: progress ) );

            if (state == IArtifactorySoftwareService.State.Success) StatusText = Strings.Get( "DownloadSuccessful" );
            if (state == IArtifactorySoftwareService.State.Failed)     StatusText = Strings.Get( "FailedDownload" );
            if (state == IArtifactorySoftwareService.State.Canceled)   StatusText = Strings.Get( "CanceledDownload" );

            // The result message stays for five seconds, then the status text is cleared and the
            // status progress reset to 0.
            await Task.Delay( 5000 );
            StatusText = string.Empty;
            StatusProgress = 0;

            await SetActiveAsync();
        }

        private async Task ImportFirmwareAsync( string filePath )
        {
            var   file = FileHelper.Get( filePath );

            // A path that does not resolve to an existing file returns silently, with no dialog.
            if ( file == null || !file.Exists ) return;

            // Cancelling is disabled for the duration of a single-file import; the success path
            // and both catch blocks set it back to true.
            CanCancel = false;

            IsLoadingIndicator = true;

            try
            {
                // The service is given a callback that shows a yes/no warning about an unsigned
                // package. The OperationCanceledException handler below covers an import that ends
                // cancelled.
                await _firmwareServices.ImportFirmwarePackageAsync( filePath: file.FullName,
                                                                    cancelDialogWarning            : () => DialogServices.ShowYesNoMessageBoxAsync( title    : Strings.Get( "Warning" ),
                                                                                                                                                    message  : Strings.Get( "UnsignedPackage" ) + "\n\n" + Strings.Get( "Proceed" ),
                                                                                                                                                    icon     : MessageBoxIcon.Warning ) );

                IsLoadingIndicator = false;

                CanCancel = true;
            }
            catch ( FirmwareImportFailedException ex )
            {
                IsLoadingIndicator = false;

                CanCancel = true;

                this.LogError( message: "Failed to import firmware package." );

                string failMessage;

                // Each known failure kind is mapped to a localized message formatted with the file
                // name; unlisted kinds fall to the UnknownError text.
                switch ( ex.Failure )
                {
                // Reason the import failed has been determined. Provide a user-friendly message.
                case FirmwareImportFailure.Duplicate:
                    failMessage = Strings.Format( formatterKey: "TheSoftwarePackageAlreadyExists", arg0: file.Name );
                    break;

                case FirmwareImportFailure.UnableToUnpack:
                    failMessage = Strings.Format( formatterKey: "UnableToUnpackSoftwarePackage", arg0: file.Name );
                    break;
                    
                case FirmwareImportFailure.IncompatibleVersion:
                    // The minimum DST version shown comes from the firmware service's current
                    // package, not from the file being imported.
                    IFirmwarePackage firmwarePackage = _firmwareServices.GetCurrentFirmwarePackage();
                    failMessage = Strings.Format( formatterKey: "MinimumDSTVersion", arg0: file.Name, arg1: firmwarePackage.MinimumDSTversion );
                    break;

                case FirmwareImportFailure.Invalid:
                    failMessage = Strings.Format( formatterKey: "SoftwarePackageIsInvalid", arg0: file.Name );
                    break;
                case FirmwareImportFailure.InvalidPublisherCertificate:
                    failMessage = Strings.Format(formatterKey: "InvalidPublisherCert", arg0: file.Name );
                    break;

                default:
                    // We haven't implemented this specific failure message, or it's not applicable. Default.
                    failMessage = Strings.Format( formatterKey: "UnknownError", arg0: file.Name );
                    break;
                }

                // If we have validation messages describing why the validation failed, append them to the list.
                if ( ex.Messages.Any() )
                {
                    // For example, messages "a" and "b" append "\n\n   * a\n   * b\n\n" to the
                    // base message.
                    failMessage += "\n\n";

                    foreach ( var validationFailure in ex.Messages )
                        failMessage += "   * " + validationFailure + "\n";

                    failMessage += "\n";
                }

                await DialogServices.ShowOkMessageBoxAsync( title: Strings.Get( "FailedToImportSoftwarePackage" ),
                                                            message: failMessage,
                                                            icon: MessageBoxIcon.Error );
            }
            catch ( OperationCanceledException )
            {
                // A cancelled import is only logged; no dialog is shown.
                IsLoadingIndicator = false;
                CanCancel = true;
                this.LogInfo( message: "Imported firmware package was canceled by user." );
            }
        }

        /// <summary>
        /// Adds the new package to the category of each compatible product and creates categories
        /// as needed; the usage map is left unchanged until the next activation.
        /// </summary>
        private void HandleFirmwareImported( object sender, FirmwareImportedEventArgs e )
        {
            var productMetas = _productServices.GetProductMetas()
                                               .Where( p => e.FirmwarePackage.CompatibleProductIds.Contains( p.Id ) ).ToArray();

            foreach ( var productMeta in productMetas )
            {
                var productCategoryViewModel = GetOrCreateProductCategoryViewModel( productMeta );

                productCategoryViewModel.AddFirmwarePackage( e.FirmwarePackage );
            }
        }

        /// <summary>
        /// Because GetOrCreateProductCategoryViewModel is used, a removal for a product that has no
        /// category creates an empty one.
        /// </summary>
        private void HandleFirmwareRemoved( object sender, FirmwareRemovedEventArgs e )
        {
            var productMetas = _productServices.GetProductMetas()
                                               .Where( p => e.FirmwarePackage.CompatibleProductIds.Contains( p.Id ) ).ToArray();

            foreach ( var productMeta in productMetas )
            {
                // NOTE: We don't remove the category view model here to avoid object construction loading and
                //       unloading occurring if we remove and subsequently add a package of a product we had none
                //       present for.

                var productCategoryViewModel = GetOrCreateProductCategoryViewModel( productMeta );

                productCategoryViewModel.RemoveFirmwarePackage( e.FirmwarePackage );
            }
        }

        /// <summary>
        /// Files are imported one after another, so each import, including any failure dialog,
        /// finishes before the next starts. As an async void method, its exceptions cannot be
        /// observed by the caller.
        /// </summary>
        private async void HandleFirmwarePackageDrop( string[] filePaths )
        {
            foreach ( var filePath in filePaths ) await ImportFirmwareAsync( filePath );
        }

        #endregion
    }
}
