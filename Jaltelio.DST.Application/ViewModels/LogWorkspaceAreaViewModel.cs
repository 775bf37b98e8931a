using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using System.Diagnostics;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Services.Storage;
using Jaltelio.DST.Framework.Storage;
using Ionic.Zip;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Build;
using Jaltelio.DST.Settings;
namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class LogWorkspaceAreaViewModel : WorkspaceAreaViewModel
    {
        #region Fields

        DateTime minTime;
        DateTime maxTime;
        ItemTypeOptionViewModel[] itemTypeOptionViewModels;
        /// <summary>
        /// Set while the select-all and deselect-all commands change every option, so the
        /// per-option handler does not save once per item; the command saves once at the end.
        /// </summary>
        bool ignoreSelectionChanges;

        [Import(AllowDefault = true)]
        private readonly IEventLogServices eventLogServices;

        [Import(AllowDefault = true)]
        private readonly IAppDataServices appDataServices;
        /// <summary>
        /// CSV is the first filter, but the chosen file's extension decides the export format, not
        /// the filter.
        /// </summary>
        private readonly string fileFilter = "CSV (*.csv)|*.csv|Log files (*.log)|*.log";

        #endregion

        public LogWorkspaceAreaViewModel()
        {
            // Create commands.
            ExportCommand = Commands.CreateAsyncCommand("export", OnExportAsync);
            SelectAllItemTypesCommand = Commands.CreateCommand("select-all-item-types", OnSelectAllItemTypes);
            DeselectAllItemTypesCommand = Commands.CreateCommand("deselect-all-item-types", OnDeselectAllItemTypes);
        }

        /// <summary>
        /// Gets the export command.
        /// </summary>
        public ICommand ExportCommand { get; }

        /// <summary>
        /// Gets the select all items command.
        /// </summary>
        public ICommand SelectAllItemTypesCommand { get; }

        /// <summary>
        /// Gets the deselect all items command.
        /// </summary>
        public ICommand DeselectAllItemTypesCommand { get; }

        /// <summary>
        /// Gets the item type option view models.
        /// </summary>
        public IEnumerable<ItemTypeOptionViewModel> ItemTypeOptionViewModels
        {
            get { return itemTypeOptionViewModels; }
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public override string Caption
        {
            get { return Strings.Get("Logs"); }
        }

        /// <summary>
        /// Builds one option per item type from the event log service and restores the ticked types
        /// from user data. With nothing stored, the default is every current type id, so all start
        /// ticked. Stored ids are split on commas. A type whose id is not in the stored set starts
        /// unticked, and stored ids with no matching type are ignored.
        /// </summary>
        [Initialize]
        void Initialize()
        {
            // Get item types.
            var itemTypes = this.eventLogServices.GetItemTypes();

            // Update view models.
            this.itemTypeOptionViewModels = itemTypes
                .Select(
                    t => this.GetViewModelFactory<ItemTypeOptionViewModel>().CreateViewModel(t)
                )
                .ToArray();

            // Update selection.
            var selectedItemTypeIds = this.appDataServices.User.GetValue("export-log-items-enabled-item-types", () => IEnumerableExtensions.ToCsv(
                    this.itemTypeOptionViewModels.Select(v => v.Model.Id)
                ))
                .Split(',')
                .ToSet();
            foreach (var itemTypeOptionViewModel in this.itemTypeOptionViewModels)
            {
                // IsSelected is set before the handler is attached, so restoring the stored
                // selection does not save it straight back.
                itemTypeOptionViewModel.IsSelected = selectedItemTypeIds.Contains(itemTypeOptionViewModel.Model.Id);
                itemTypeOptionViewModel.IsSelectedChanged += HandleIsSelectedChanged;
            }
        }

        /// <summary>
        /// The options raise IsSelectedChanged into this view model, so the handlers are removed
        /// before disposal.
        /// </summary>
        protected override void OnDispose()
        {
            // Dereference from item types.
            foreach (var itemTypeOptionViewModel in this.itemTypeOptionViewModels)
                itemTypeOptionViewModel.IsSelectedChanged -= HandleIsSelectedChanged;

            // Base class
            base.OnDispose();
        }

        /// <summary>
        /// Gets the minimum time.
        /// </summary>
        [FormProperty("MinimumTime", "")]
        public DateTime MinTime
        {
            get { return this.minTime; }
            set { this.SetPropertyBackingField(ref this.minTime, value); }
        }

        /// <summary>
        /// Gets the maximum time.
        /// </summary>
        [FormProperty("MaximumTime", "")]
        public DateTime MaxTime
        {
            get { return this.maxTime; }
            set { this.SetPropertyBackingField(ref this.maxTime, value); }
        }

        /// <summary>
        /// Called when as the workspace area is activated.
        /// </summary>
        protected override Task OnActivatedAsync()
        {
            // Reset times.
            this.MaxTime = DateTime.Now;
            // Every activation resets the range to the last 24 hours. For example, activating at
            // 10:00 gives 10:00 the day before up to 10:00 now. A range entered earlier is not
            // kept.
            this.MinTime = this.MaxTime.AddDays(-1);

            // Base class
            return base.OnActivatedAsync();
        }

        /// <summary>
        /// Gets the enabled item types.
        /// </summary>
        /// <returns></returns>
        private string[] GetEnabledItemTypeIds()
        {
            // Ids come in the order of the item types from the event log service. The same list
            // feeds both the export query and the stored selection.
            return this.itemTypeOptionViewModels
                .Where(vm => vm.IsSelected)
                .Select(vm => vm.Model.Id)
                .ToArray();
        }

        /// <summary>
        /// Called when the Export command is executed.
        /// </summary>
        async Task OnExportAsync()
        {
            string filePath = await this.DialogServices.ShowSaveFileDialogAsync(this.fileFilter, "export-log-items");
            // Null means the save dialog was cancelled, and nothing is exported.
            if (filePath == null)
                return;

            // Create the query.
            var query = new EventLogQuery
            {
                MinTimestamp = this.MinTime,
                MaxTimestamp = this.MaxTime,
            };
            var enabledItemTypeIds = this.GetEnabledItemTypeIds();
            foreach (var enabledItemTypeId in enabledItemTypeIds)
                query.TypeIds.Add(enabledItemTypeId);

            // Determine the output file format.
            var extension = new FileInfo(filePath).Extension;
            // Only a .csv extension, in any case, gives CSV; any other extension, or none, gives
            // the Log format.
            var format = extension.Equals(".csv", StringComparison.OrdinalIgnoreCase)
                ? EventLogExportFormat.CSV
                : EventLogExportFormat.Log;

            //Export
            await this.eventLogServices.ExportItemsAsync(filePath, format, query);

            //Get explorer path
            string explorer = System.Environment.GetEnvironmentVariable("windir") + "\\explorer.exe";

            //Display export successful dialog
            if (await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("LogSuccessfullyExported"), Strings.Get("DoYouWishToOpenTheLogFile"), MessageBoxIcon.Question))
            {
                // Runs only on Yes, after the export has finished. The path is quoted so a path
                // with spaces reaches Explorer as a single argument.
                Process.Start(explorer, $"\"{filePath}\"");
            }
        }

        /// <summary>
        /// Saves the selected item types.
        /// </summary>
        private void SaveSelectedItemTypes()
        {
            var csv = IEnumerableExtensions.ToCsv(this.GetEnabledItemTypeIds());
            this.appDataServices.User.SetValue("export-log-items-enabled-item-types", csv);
        }

        /// <summary>
        /// Called when the select all item types command is executed.
        /// </summary>
        void OnSelectAllItemTypes()
        {
            // Stays set until the finally block, even if a setter throws, so later single changes
            // are saved again.
            this.ignoreSelectionChanges = true;
            try
            {
                // Update selection.
                foreach (var viewModel in this.itemTypeOptionViewModels)
                    viewModel.IsSelected = true;
                // One save for the whole batch, made while the flag still blocks the handler.
                this.SaveSelectedItemTypes();
            }
            finally
            {
                // Restore.
                this.ignoreSelectionChanges = false;
            }
        }

        /// <summary>
        /// Called when the deselect all item types command is executed.
        /// </summary>
        void OnDeselectAllItemTypes()
        {
            this.ignoreSelectionChanges = true;
            try
            {
                // Update selection.
                foreach (var viewModel in this.itemTypeOptionViewModels)
                    viewModel.IsSelected = false;

                // Save it.
                this.SaveSelectedItemTypes();
            }
            finally
            {
                // Restore.
                this.ignoreSelectionChanges = false;
            }
        }

        /// <summary>
        /// Called when the selection of an item type has been changed.
        /// </summary>
        void HandleIsSelectedChanged(object sender, EventArgs e)
        {
            if (this.ignoreSelectionChanges)
                return;

            // Every single change rewrites the full selection, not just the changed type.
            this.SaveSelectedItemTypes();
        }

        [Export]
        public class ItemTypeOptionViewModel : ViewModelBase<IEventLogItemType>
        {
            /// <summary>
            /// Starts ticked; Initialize overwrites it from the stored selection.
            /// </summary>
            bool isSelected = true;

            /// <summary>
            /// Gets the caption.
            /// </summary>
            public string Caption
            {
                get { return this.Model.Caption; }
            }

            /// <summary>
            /// Gets a value indicating whether the item is selected.
            /// </summary>
            public bool IsSelected
            {
                get { return this.isSelected; }
                set { this.SetPropertyBackingField(ref this.isSelected, value, this.OnIsSelectedChanged); }
            }

            /// <summary>
            /// Occurs when <see cref="IsSelected"/> has changed.
            /// </summary>
            public event EventHandler IsSelectedChanged;

            /// <summary>
            /// Called when <see cref="IsSelected"/> has changed.
            /// </summary>
            void OnIsSelectedChanged()
            {
                this.IsSelectedChanged.Raise(this);
            }
        }
    }
}
