/*
 * Wraps one firmware package as a row in the package manager, exposing its name, an
 * alternating-row flag and four async commands that are wired up in the constructor. Save asks for
 * a .dfp path and exports the package by its id, and Remove asks for confirmation before removing
 * it. Help and usage text are built only when their commands run, and are stored in HelpInfo and
 * UsageInfo. Usage data comes from the nearest PackageManagerWorkspaceAreaViewModel ancestor,
 * looked up by the package id.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Help;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class PackageManagerFirmwarePackageViewModel : ViewModelBase< IFirmwarePackage >
    {
        [Import( true )]
        private readonly IFirmwareServices firmwareServices = null;

        [Import( true )]
        private readonly IHelpServices helpServices = null;

        public PackageManagerFirmwarePackageViewModel()
        {
            // Each command is created once here, so the command properties need no setters; the
            // handlers are the private async methods below.
            this.SaveCommand = this.Commands.CreateAsyncCommand( "save", OnSaveAsync );
            this.RemoveCommand = this.Commands.CreateAsyncCommand( "remove", OnRemoveAsync );
            this.LoadHelpCommand = this.Commands.CreateAsyncCommand( "load-help", LoadHelpAsync );
            this.LoadUsageCommand = this.Commands.CreateAsyncCommand( "load-usage", LoadUsageAsync );
        }

        public string DisplayName =>
            this.Model.DisplayName;

        /// <summary>
        /// PackageManagerProductCategoryViewModel sets this from the row's index after every sort,
        /// so it follows list position rather than anything about the package.
        /// </summary>
        public bool IsEven
        {
            get => this.isEven;
            set => this.SetPropertyBackingField( ref this.isEven, value );
        }

        private bool isEven = false;

        public ICommand SaveCommand { get; }

        public ICommand RemoveCommand { get; }

        public ICommand LoadHelpCommand { get; }

        public ICommand LoadUsageCommand { get; }

        public bool HasHelp =>
            !string.IsNullOrWhiteSpace( this.Model.Description );

        /// <summary>
        /// This is not cached: each read walks up to the workspace ancestor and queries the usages
        /// again.
        /// </summary>
        public bool HasUsage =>
            this.FindAncestorViewModelOfType< PackageManagerWorkspaceAreaViewModel >( includeCurrent: false ).GetFirmwareUsages( this.Model.Id ).Any();

        public HelpInfo HelpInfo
        {
            get => this.helpInfo;
            set => this.SetPropertyBackingField( ref this.helpInfo, value );
        }

        private HelpInfo helpInfo = null;

        public HelpInfo UsageInfo
        {
            get => this.usageInfo;
            set => this.SetPropertyBackingField( ref this.usageInfo, value );
        }

        private HelpInfo usageInfo = null;

        protected override async Task< string > GetAutomationContextPathAsync()
        {
            return $"firmware-package-row.{this.Model.Id}";
        }

        private async Task OnSaveAsync()
        {
            // The suggested file name is the package Name plus ".dfp"; a null path returns without
            // exporting anything.
            var filePath = await this.DialogServices.ShowSaveFileDialogAsync( filter: this.fileFilter, key: "save-firmware-package", fileName: this.Model.Name + ".dfp" );
            if( filePath is null )
            {
                return;
            }
            await this.firmwareServices.ExportFirmwarePackageAsync( this.Model.Id, filePath );
		}

        private async Task OnRemoveAsync()
        {
            // A false answer returns before anything is removed; removal goes through the services
            // by id, not through this row.
            var result = await this.DialogServices.ShowYesNoMessageBoxAsync( this.Strings.Get( "Confirm" ), this.Strings.Format( "AreYouSureThatYouWantToRemoveTheSoftwarePackage", this.DisplayName ), MessageBoxIcon.Question );
            if( result == false )
            {
                return;
            }
            await this.firmwareServices.RemoveFirmwarePackageAsync( this.Model.Id );
        }

        private async Task LoadHelpAsync()
        {
            // The height is 20 plus the text height computed at the same 400 width, so the box
            // grows with the wrapped description.
            this.HelpInfo = await this.helpServices.CreateHelpAsync(
                this.Model.Description,
                width: 400,
                height: 20.0 + HelpInfo.ComputeHeight( this.Model.Description, 400.0 ) );
        }

        private async Task LoadUsageAsync()
        {
            // Usages are ordered newest first, then deduplicated on the pair (calendar date,
            // device), so repeated uses of one device on one day produce a single line.
            var firmwareUsages = this.FindAncestorViewModelOfType< PackageManagerWorkspaceAreaViewModel >( includeCurrent: false )
                .GetFirmwareUsages( this.Model.Id )
                .OrderByDescending( u => u.Timestamp )
                .Distinct( u => Tuple.Create( u.Timestamp.Date, u.Device ) )
                .ToArray();
            // Each usage becomes one line ending in a <LineBreak /> tag, and an empty result
            // leaves this an empty string.
            var usage = "";
            foreach( var firmwareUsage in firmwareUsages )
            {
                usage += $"{firmwareUsage.Timestamp.ToLongDateString()}: {firmwareUsage.Device.Name} ({firmwareUsage.Device.Product.Meta.Title})<LineBreak />";
            }
            // The height is 20 plus 30 per line; for example, three distinct usages give 20 + 90 =
            // 110.
            this.UsageInfo = await this.helpServices.CreateHelpAsync(
                usage,
                width: 600,
                height: 20.0 + ( 30.0 * firmwareUsages.Length ) );
        }

        private string fileFilter = $"DST Firmware Packages (*.dfp)|*.dfp";
    }
}
