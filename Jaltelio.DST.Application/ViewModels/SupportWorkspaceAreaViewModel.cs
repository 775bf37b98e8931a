/*
 * Provides the support page: opening an IOM PDF, exporting application logs as a zip, and a menu
 * entry that opens the event log export page. Each new instance first deletes files older than 90
 * days from the log folder and its subfolders. A log export takes up to 30 of the newest files
 * from the log folder and up to 30 from its dumps subfolder, and zips the dump files under a
 * "dumps" entry folder. An interactive export asks for a path and offers to open the result, while
 * the automation command writes to a Desktop folder without the prompt or the offer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ionic.Zip;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Services.Storage;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Build;
using Jaltelio.DST.Settings;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class SupportWorkspaceAreaViewModel : WorkspaceAreaViewModel
    {
        #region Fields
        private static readonly string _defaultIomFileName = "IOM_DST_PCM.pdf";
        private static readonly string _iomDownloadFolder = "IOM documents";
        /// <summary>
        /// A property, so it is evaluated on each access and follows the log manager's current
        /// directory, falling back to the fixed path only when that directory is null.
        /// </summary>
        private static string _logFolder => LogManager.Current.FileLogDirectory ?? @"C:\Temp\logs\Jaltelio DST";
        /// <summary>
        /// SaveAppLogFiles compares each file's DirectoryName to this exact string to decide which
        /// files go into the "dumps" folder of the zip.
        /// </summary>
        private static string _dumpFolder => Path.Combine(_logFolder, "dumps");
        /// <summary>
        /// Retention period in days used by DeleteAppLogFiles.
        /// </summary>
        private static readonly int _saveLogsDays = 90;

        /// <summary>
        /// Used only for the error box in OnLoadAsync; the export methods use the inherited
        /// DialogServices.
        /// </summary>
        [Import(AllowDefault = true)]
        private readonly IDialogServices _dialogServices;

        [Import(AllowDefault = true)]
        private readonly IContentServices _contentServices;

        [Import(AllowDefault = true)]
        private readonly IStorageServices _storageServices;

        [Import(AllowDefault = true)]
        private readonly ILanguageServices _languageServices;
        private readonly string _fileFilter = "Zip (*.zip)|*.zip";
        /// <summary>
        /// Created on the first selection of the Logs menu entry and reused on later selections.
        /// </summary>
        private LogWorkspaceAreaViewModel _logs;

        #endregion

        public SupportWorkspaceAreaViewModel()
        {
            // Create commands.
            this.LoadCommand = Commands.CreateAsyncCommand("load-pdf", OnLoadAsync, CanLoad);
            this.ExportAppLogsCommand = Commands.CreateAsyncCommand("export-app-logs", OnExportAppLogsAsync, CanExportAppLogs);

            // Runs synchronously every time an instance is constructed, before any command can be
            // used.
            this.DeleteAppLogFiles();
        }

        /// <summary>
        /// Deletes the older app log files.
        /// Different date from the intuitive one as it might be necessary to acquire a longer history.
        /// </summary>
        private void DeleteAppLogFiles()
        {
            if (Directory.Exists(_logFolder))
            {
                // AllDirectories also covers the dumps subfolder, so old dump files are removed as
                // well.
                var files = Directory.GetFiles(_logFolder, "*.*", SearchOption.AllDirectories);
                // A file last written 91 days ago is older than the cutoff and is deleted; one
                // written 89 days ago is kept; both sides use local time.
                var cutoffDate = DateTime.Now.AddDays(-_saveLogsDays);
                foreach (var file in files)
                {
                    // Each file has its own try, so a file that cannot be read or deleted is
                    // logged and the loop moves on.
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        if (fileInfo.LastWriteTime < cutoffDate)
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogError($"Error deleting file {file}: {ex.Message}");
                    }
                }
            }
            else
            {
                this.LogDebug("Log folder does not exist.");
            }
        }

        public override string Caption
        {
            get
            {
                return this.Strings.Get("Support");
            }
        }

        protected override async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
        {
            // The base entries are added first; the Logs entry then uses ??= style assignment to
            // create the log view model once and push the same instance each time.
            await base.OnConfigureMenuAsync(menuBuilder);

            // The event log export page.
            menuBuilder.AddSelectable("show-logs", ResourceUris.EventImage, "Logs", () => this.WorkspaceAreaViewModelManager.PushWorkspaceAreaViewModelAsync(this._logs ?? (this._logs = this.GetViewModelFactory<LogWorkspaceAreaViewModel>().CreateViewModel())));
        }

        public ICommand LoadCommand { get; }
        public ICommand ExportAppLogsCommand { get; }

        private bool CanLoad()
        {
            return true;
        }

        private bool CanExportAppLogs()
        {
            return true;
        }

        /// <summary>
        /// Called when the export app logs asynchronous.
        /// </summary>
        private async Task OnExportAppLogsAsync()
        {
            // An empty path means "ask the user", and true means the user is offered the chance to
            // open the result.
            await this.OnExportAppLogsAsync("", true);
        }

        private async Task OnExportAppLogsAsync(string filePath = "", bool showDialog = true)
        {
            // Dialog to ask for the file
            if (filePath == string.Empty)
            {
                // The stamp stops at minutes, so two exports in the same minute get the same
                // default name.
                string defaultFileName = $"Application_logs_{DateTime.Now:yyyy-MM-dd_HH-mm}";
                string defaultExtension = "zip";

                filePath = await this.DialogServices.ShowSaveFileDialogAsync(
                    _fileFilter,
                    "export-app-logs",
                    extension: defaultExtension,
                    fileName: defaultFileName
                );
                // Null means the dialog was cancelled, and nothing is written.
                if (filePath == null)
                {
                    return;
                }
            }



            // Any failure while zipping, including the missing-folder exception, is logged and
            // shown in an error box rather than thrown; this also happens on the automation path,
            // even though showDialog is false there.
            try
            {
                await this.SaveAppLogFiles(filePath);

                this.LogInfo($"Application log files successfully saved to \"{filePath}\"");

                //Open only if dialog is shown - not for automation
                if (showDialog)
                {
                    if (await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("AppLogFilesSuccessfullySaved"), Strings.Get("DoYouWishToOpenTheApplicationLogFiles"), MessageBoxIcon.Question))
                    {
                        // Starts the zip path itself, unlike OnLoadAsync, which passes the path to
                        // explorer.exe.
                        Process.Start(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to save application log files to \"{filePath}\". Reason: {ex.Message}");
                await this.DialogServices.ShowOkMessageBoxAsync(this.Strings.Get("Error"), this.Strings.Format("Failed to save the application log files to \"{0}\"", filePath), MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// noOfFiles caps each folder on its own, so a zip holds at most 60 files with the default.
        /// </summary>
        private async Task SaveAppLogFiles(string filePath, int noOfFiles = 30)
        {
            if (!Directory.Exists(_logFolder))
            {
                // Caught by OnExportAppLogsAsync, which logs it and shows the error box.
                throw new DirectoryNotFoundException($"Log folder not found: {_logFolder}");
            }

            // Only top-level files are listed here, so dump files are not counted toward this cap;
            // with 45 files in the folder, the 30 most recently written are kept.
            var recentFiles = Directory.GetFiles(_logFolder)
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.LastWriteTime)
                .Take(noOfFiles).ToList();

            if (Directory.Exists(_dumpFolder))
            {
                recentFiles.AddRange(Directory.GetFiles(_dumpFolder)
                    .Select(f => new FileInfo(f))
                    .OrderByDescending(f => f.LastWriteTime)
                    .Take(noOfFiles));
            }

            using (ZipFile zipFile = new ZipFile())
            {
                foreach (var file in recentFiles)
                {
                    // An exact string match; every other file lands at the root of the zip.
                    string directoryInZip = file.DirectoryName == _dumpFolder ? "dumps" : "";
                    zipFile.AddFile(file.FullName, directoryInZip);
                }
                // The zip is saved on a worker thread so the caller is not blocked, and it is
                // disposed only after the save completes, because the await sits inside the using
                // block.
                await Task.Run(() => zipFile.Save(filePath));
            }
        }

        /// <summary>
        /// Called when the load pdf is executed.
        /// </summary>
        private async Task OnLoadAsync()
        {
            string explorer = System.Environment.GetEnvironmentVariable("windir") + "\\explorer.exe"; //It is opened to have double quotation marks
            // The default English-named PDF is taken from the "Resources" content directory.
            var contentFolder = this._contentServices.GetContentDirectory("Resources");

            string fileLocation = Path.Combine(contentFolder.ToString(), _defaultIomFileName);

            var downloadFolder = this._storageServices.GetDynamicContentRootFolder().GetDirectory(_iomDownloadFolder).Ensure();
            var langId = this._languageServices.CurrentLanguage.Id;        

            // This is a substring match on the current language id, so the first downloaded file
            // whose name contains it replaces the default; if several match, the one chosen
            // depends on the order of GetFiles.
            var iomOtherLanguageFile = downloadFolder.GetFiles().FirstOrDefault(f => f.Name.Contains(langId));
            if (iomOtherLanguageFile != null)
            {
                fileLocation = iomOtherLanguageFile.FullName;
            }


            try
            {
                // A missing file is raised as FileNotFoundException so that it shares the handler
                // below; other exceptions from Process.Start are not caught here.
                if (File.Exists(fileLocation))
                {
                    Process.Start(explorer, $"\"{fileLocation}\"");
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (FileNotFoundException)
            {
                var errorMessage =  $"Could not open the file: {fileLocation}";
                // Log the error message and show dialog
                this.LogError(errorMessage);
                // The message box is scheduled on the UI thread, and its task is not awaited.
                this.InvokeOnUIThread(() => this._dialogServices.ShowOkMessageBoxAsync("Error", errorMessage, MessageBoxIcon.Error));
            }
        }

        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);
            // Registers a command that exports without the save dialog and without the offer to
            // open the zip.
            context.WithCommand("export-app-logs-non-interactive", async () =>
            {
                // Save to the desktop without asking for a file path.
                var oneDriveFolder = System.Environment.GetEnvironmentVariable("OneDrive");
                // A non-empty OneDrive variable is preferred, otherwise the user profile is used;
                // with OneDrive unset, the zip goes to the user profile's Desktop folder, named
                // with the same minute stamp as the interactive default.
                var baseFolder = string.IsNullOrEmpty(oneDriveFolder)
                    ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)
                    : oneDriveFolder;
                var fileName = $"Application_logs_{DateTime.Now:yyyy-MM-dd_HH-mm}.zip";
                await OnExportAppLogsAsync(Path.Combine(baseFolder, "Desktop", fileName), false);
            });
        }

        /// <summary>
        /// Gets a string denoting the current context path for automation purposes.
        /// </summary>
        protected override async Task<string> GetAutomationContextPathAsync()
        {
            // The automation context path for this area, which is constant.
            return "support-page";
        }

    }
}
