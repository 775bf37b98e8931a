/*
 * Shows a device dump as a refreshable, filterable table of key/value cells. Each refresh requests
 * a new dump from the device model, adopts its value type and updates cells by key. Keys already
 * seen reuse their cell through the dictionary, while new keys get a cell appended to the
 * observable collection. Rows therefore keep their first-seen order and are never removed. The
 * current filter is reapplied after every refresh, so new cells follow it too.
 */
namespace Jaltelio.DST.Application.ViewModels
{
    using Jaltelio.DST.Commands;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Presentation.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    [Export(ComponentLifeStyle.Transient)]
    public class DeviceDumpViewModel : ViewModelBase<IDevice>
    {
        /// <summary>
        /// This dictionary holds the same cell instances as cellViewModels, keyed by the dump key's
        /// string form, so each key maps to one row.
        /// </summary>
        private readonly Dictionary<string, CellViewModel> cellViewModelsByKey = new Dictionary<string, CellViewModel>();
        private readonly ObservableCollection<CellViewModel> cellViewModels = new ObservableCollection<CellViewModel>();

        private string? filter;
        private DeviceDumpValueType valueType;

        public DeviceDumpViewModel()
        {
            this.RefreshCommand = this.Commands.CreateAsyncCommand("refresh", this.OnRefreshAsync);
        }

        public ICommand RefreshCommand { get; }

        public DeviceDumpValueType ValueType
        {
            get
            {
                return this.valueType;
            }
            set
            {
                this.SetPropertyBackingField(ref this.valueType, value);
            }
        }

        public IEnumerable<CellViewModel> CellViewModels
        {
            get
            {
                return this.cellViewModels;
            }
        }

        public string? Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                // OnFilterChanged is passed as the change callback, so editing the filter
                // re-filters the existing cells.
                this.SetPropertyBackingField(ref this.filter, value, this.OnFilterChanged);
            }
        }

        private void OnFilterChanged()
        {
            System.Text.RegularExpressions.Regex regex;
            try
            {
                // The filter is a case-insensitive regular expression searched anywhere in the
                // key, and null becomes ".*" so every cell matches. For example, the filter "temp"
                // matches both "Temp1" and "MOTOR_TEMP".
                regex = new System.Text.RegularExpressions.Regex(this.filter ?? ".*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                // Not (yet) a valid expression while the user types: keep the cells as they are.
                return;
            }

            foreach (var cellViewModel in this.cellViewModels)
            {
                // Filtering only toggles IsAvailable rather than removing cells, so hidden cells
                // still receive new values on refresh.
                cellViewModel.IsAvailable = regex.IsMatch(cellViewModel.Key);
            }
        }

        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            // The first load happens when the view model becomes ready, and later loads come from
            // RefreshCommand.
            await this.RefreshAsync();
        }

        private async Task OnRefreshAsync()
        {
            await this.RefreshAsync();
        }

        private async Task RefreshAsync()
        {
            var dump = await this.Model.CreateDumpAsync();
            this.ValueType = dump.ValueType;

            foreach (var key in dump.Keys)
            {
                // Key objects are compared by their ToString text. The lambda creates the row for
                // a key without one and appends it to the visible collection.
                var cellViewModel = this.cellViewModelsByKey.GetValue(key.ToString(), k =>
                {
                    var newCellViewModel = new CellViewModel(k);
                    this.cellViewModels.Add(newCellViewModel);
                    return newCellViewModel;
                });

                var value = dump.GetValue(key);
                // Each value is formatted using the value type of this dump, which was also copied
                // to ValueType above.
                cellViewModel.Value = this.CreateCellValue(dump.ValueType, value);
            }

            this.OnFilterChanged();
        }

        private string CreateCellValue(DeviceDumpValueType valueType, object value)
        {
            if (valueType == DeviceDumpValueType.Bits16)
            {
                // The boxed value is unboxed as ushort and written as 16 binary digits, so 5
                // becomes "0000000000000101". A value boxed as another numeric type, such as int,
                // makes this cast throw InvalidCastException.
                return Convert.ToString((ushort)value, 2).PadLeft(16, '0');
            }
            else
            {
                return value.ToString();
            }
        }

        public class CellViewModel : ViewModelBase
        {
            private string key;
            private string? value;
            /// <summary>
            /// New cells start visible and then take the filter's verdict when OnFilterChanged runs
            /// at the end of RefreshAsync.
            /// </summary>
            private bool isAvailable = true;

            public CellViewModel(string key)
            {
                this.Key = key;
            }

            public bool IsAvailable
            {
                get
                {
                    return this.isAvailable;
                }
                set
                {
                    this.SetPropertyBackingField(ref this.isAvailable, value);
                }
            }

            public string Key
            {
                get
                {
                    return this.key;
                }
                set
                {
                    this.SetPropertyBackingField(ref this.key, value);
                }
            }

            public string? Value
            {
                get
                {
                    return this.value;
                }
                set
                {
                    this.SetPropertyBackingField(ref this.value, value);
                }
            }
        }
    }
}
