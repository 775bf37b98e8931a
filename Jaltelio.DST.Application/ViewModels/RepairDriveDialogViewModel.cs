/*
 * Backs the dialog that recovers a drive over a serial port through the IMC API service. OnCreated
 * fills the port list, preselects the first port, and starts a background loop that polls for new
 * serial ports once a second until the view model is disposed, swapping the list on the UI thread.
 * RepairDriveAsync resolves the port, runs the recovery while the main window shows a loading
 * indicator, and reports the outcome in a message box. The port field takes its options and
 * validation from the nested PortOptions and PortValidator, which read the view model's current
 * state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.IO.Ports;
using Jaltelio.DST.Logging;


namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class RepairDriveDialogViewModel : DialogViewModelBase
    {
        private bool _isLoading;
        private SelectableOption<IConnectionPreset> _selectedConnectionPresetOption;
        private SelectableOption<string> _selectedPortOption;
        private SelectableOption<string>[] _availablePortsOptions;

        [Import(Required = true)]
        private readonly IImcAPIServices _imcAPIServices = null;

        public override string Title => Strings.Get("RepairIcs");

        /// <summary>
        /// The Path of a serial preset takes precedence over the port chosen in the form; with no
        /// serial preset selected, the chosen port value is used, or null.
        /// </summary>
        public string SelectedPort => GetConnectionPresetAs<SerialConnectionPresetContent>()?.Path ?? _selectedPortOption?.Value;

        public TConnectionPreset GetConnectionPresetAs<TConnectionPreset>() where TConnectionPreset : class => 
            _selectedConnectionPresetOption?.Value?.Content as TConnectionPreset;

        public IProductMeta SelectedProductMeta { get; set; }

        [FormProperty("Port", "serial", ShowIsRequiredText = false, Options = typeof(PortOptions), Validator = typeof(PortValidator), Id = "serial-port")]
        public SelectableOption<string> SelectedPortOption
        {
            get => _selectedPortOption;
            set
            {
                SetPropertyBackingField( ref _selectedPortOption, value);                
            }
        }
        

        /// <summary>
        /// Setting this also copies the value onto the ancestor MainWindowViewModel's loading
        /// indicator before the change notification is raised.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set {
                _isLoading = value;
                var mainWindowViewModel = this.FindAncestorViewModelOfType<MainWindowViewModel>();
                mainWindowViewModel.ShowLoadingIndicator = _isLoading;
                OnPropertyChanged( "IsLoading" );
            }
        }

        public async Task RepairDriveAsync(string port)
        {
            IsLoading = true;
            // A null, empty or whitespace argument such as "  " falls back to SelectedPort.
            string portToRepair = string.IsNullOrWhiteSpace(port) ? SelectedPort : port;
            string statusMessage = null;
            bool status = false;
            try
            {
                statusMessage = await _imcAPIServices.BrickedDriveRecoveryAsync(portToRepair);
                // The service signals success with a null or whitespace message; any other text is
                // taken as the failure reason.
                status = string.IsNullOrWhiteSpace(statusMessage);
            }
            catch ( Exception ex )
            {
                // The exception is logged and its message is shown to the user as the failure
                // reason instead of being rethrown.
                this.LogError( ex );
                statusMessage = ex.Message;
                status = false;
            }
            finally
            {
                string message = status ? "Repair of ICS successfully completed. Please restart the drive." :  "Repair of ICS failed.\n\n" + statusMessage;
                MessageBoxIcon icon = status ? MessageBoxIcon.Information : MessageBoxIcon.Error;
                // The loading indicator is cleared before the message box is awaited, so it is
                // gone while the result is on screen.
                IsLoading = false;
                await DialogServices.ShowOkMessageBoxAsync(System.Windows.Application.Current.MainWindow, "Repair ICS status", message, icon);
            }            
        }
        
        protected override void OnCreated()
        {
            _availablePortsOptions = SerialPortHelper.GetSelectableSerialPorts();
            SelectedPortOption = _availablePortsOptions.FirstOrDefault();

            // The loop runs on a thread-pool thread and checks IsDisposed on each pass, so it
            // stops within about a second after disposal.
            Task.Run(() =>
            {
                while (!IsDisposed)
                {
                    if (SerialPortHelper.NewPortsDetected())
                    {
                        this.LogInfo("Detecting new serial ports");
                        var availablePortsOptions = SerialPortHelper.GetSelectableSerialPorts();
                        // The new list is read off the UI thread, but the field is replaced and
                        // the form refreshed only on the UI thread.
                        InvokeOnUIThread(() =>
                        {
                            _availablePortsOptions = availablePortsOptions;
                            Refresh();

                            //If the serial ports has changed and the selected index is invalid the combo will give an nullref error.
                            bool selectedSerialPortRemoved = _availablePortsOptions == null || _availablePortsOptions.IsEmpty() || !_availablePortsOptions.Contains(SelectedPortOption);
                            // When the previous selection is no longer in the list, the first port
                            // is chosen (null if none remain) and the form property view models
                            // are notified.
                            if (selectedSerialPortRemoved)
                            {
                                SelectedPortOption = _availablePortsOptions.FirstOrDefault();
                                NotifyFormPropertyViewModelsChanged();
                            }
                        });
                    }

                    Task.Delay( 1000 ).Wait();
                }
            });
            base.OnCreated();
        }
        
        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return "repair-drive-dialog";
        }

        private class PortOptions : FormPropertyOptionsProviderBase<RepairDriveDialogViewModel>
        {
            protected override System.Collections.Generic.IEnumerable<object> GetOptions() => Context._availablePortsOptions;
        }

        private class PortValidator : FormPropertyValidatorBase<RepairDriveDialogViewModel>
        {
            public override System.Collections.Generic.IEnumerable<FormPropertyValidation> Validate()
            {
                // The field is required in practice even though ShowIsRequiredText is false.
                // Because SelectedPort includes a serial preset's Path, such a preset passes even
                // when no port option is chosen.
                if (Context.SelectedPort.IsNullOrEmpty())
                {
                    // Required validation
                    yield return new FormPropertyValidation(FormPropertyValidationStatus.Error, Context.Strings.Get("DeviceIsNotConnected"));
                }
            }
        }
    }
}
