/*
 * Backs a dialog where the user picks a product, a connection preset, serial or TCP settings, a
 * site and, when SimulatorSettings._.IsEnabled is true, a product support version, then turns
 * those choices into a ConnectionMethod. Attributed form properties are bound to private option
 * arrays through nested option providers, and their setters run handlers that rebuild the
 * dependent lists: product leads to presets, and presets lead to which categories are enabled.
 * OnCreated has to run before the form is used, because it fills every option array, restores the
 * last product and port from user app data, and starts a background poll for serial ports that
 * lasts until disposal. Values stored in the selected preset's content take priority over
 * user-entered values, both in the Selected* getters and in FormPropertyFilter, which hides the
 * fields the preset already supplies.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Simulator;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.IO.Ports;
using Jaltelio.DST.Presentation.ViewModels.Dialog;
using Jaltelio.DST.Services.Connectivity;

namespace Jaltelio.DST.Application.ViewModels
{
    [Export]
    public class ConnectDeviceDialogViewModel : DialogViewModelBase
    {
        #region Imports

        /// <summary>
        /// These services come in through the Import attribute rather than a constructor parameter,
        /// and the product and port setters already call _appDataServices when OnCreated assigns
        /// them.
        /// </summary>
        [Import(true)]
        private readonly IProductServices _productServices;

        [Import(true)]
        private readonly ISiteServices _siteServices;

        [Import(true)]
        private readonly IAppDataServices _appDataServices;

        #endregion

        #region Fields

        /// <summary>
        /// IsTcpSettingsVisible reads .Value.Id from this field without a null check, so a product
        /// must be selected before that property is evaluated.
        /// </summary>
        private SelectableOption<IProductMeta> _selectedProductMetaOption;

        private SelectableOption<IProductMeta>[] _availableProductsMetaOptions;

        private SelectableOption<IConnectionPreset> _selectedConnectionPresetOption;

        private SelectableOption<SerialBaudRate> _selectedBaudRateOption;

        private SelectableOption<SerialParity> _selectedParityOption;

        private SelectableOption<SerialStopBits> _selectedStopBitsOption;

        private SelectableOption<ISite>[] _availableSiteOptions;
        /// <summary>
        /// Defaults for the TCP fields; CreateConnectionMethod only uses them when the TCP preset
        /// content leaves IPAddress or Port null.
        /// </summary>
        private int _tcpPort = 1234;
        private string _tcpIPAddress = "127.0.0.1";

        private bool _isSimulated;

        private SelectableOption<IProduct> _selectedProductSupportVersionOption;

        private SelectableOption<string> _selectedPortOption;

        private SelectableOption<IConnectionPreset>[] _availableConnectionPresetOptions;

        private SelectableOption<IProduct>[] _availableProductSupportVersionOptions;

        private SelectableOption<string>[] _availablePortsOptions;

        private SelectableOption<ISite> _selectedSiteOption;
        #endregion

        #region Constructors

        /// <summary>
        /// Only this constructor copies the simulator flag; the internal one leaves IsSimulated
        /// false.
        /// </summary>
        public ConnectDeviceDialogViewModel()
        {
            _isSimulated = SimulatorSettings._.IsEnabled;
        }

        /// <summary>
        /// Supplies ready-made support version options, but OnCreated replaces them whenever
        /// SimulatorSettings._.IsEnabled is true.
        /// </summary>
        internal ConnectDeviceDialogViewModel(SelectableOption<IProduct>[] availableProductSupportVersionOptions)
        {
            _availableProductSupportVersionOptions = availableProductSupportVersionOptions;
        }

        #endregion

        #region Properties

        public override string Title => Strings.Get("ConnectToDevice");

        public IConnectionPreset SelectedConnectionPreset => _selectedConnectionPresetOption?.Value;

        /// <summary>
        /// Fallback order is preset content first, then the user's option, then the enum default,
        /// so a preset that fixes BaudRate wins even if another rate was picked earlier.
        /// </summary>
        public SerialBaudRate SelectedBaudRate
            => GetConnectionPresetAs<SerialConnectionPresetContent>()?.BaudRate
                ?? _selectedBaudRateOption?.Value
                ?? default(SerialBaudRate);

        /// <summary>
        /// Unlike the baud rate and stop bits, parity falls back to ParityNone rather than the enum
        /// default.
        /// </summary>
        public SerialParity SelectedParity
            => GetConnectionPresetAs<SerialConnectionPresetContent>()?.Parity
                ?? _selectedParityOption?.Value
                ?? SerialParity.ParityNone;

        public SerialStopBits SelectedStopBits
            => GetConnectionPresetAs<SerialConnectionPresetContent>()?.StopBits
                ?? _selectedStopBitsOption?.Value
                ?? default(SerialStopBits);

        /// <summary>
        /// Evaluates to null when neither the preset path nor a port option exists; PortValidator
        /// reports that case as an error.
        /// </summary>
        public string SelectedPort
            => GetConnectionPresetAs<SerialConnectionPresetContent>()?.Path
                ?? _selectedPortOption?.Value
                ?? null;

        public ISite SelectedSite
            => _selectedSiteOption?.Value
                ?? null;

        public IProduct SelectedProductSupportVersion
            => _selectedProductSupportVersionOption?.Value
                ?? null;

        /// <summary>
        /// Yields null when there is no preset, when it has no content, or when the content is of
        /// another type, for example serial content requested as TcpConnectionPresetContent.
        /// </summary>
        public TConnectionPreset GetConnectionPresetAs<TConnectionPreset>()
            where TConnectionPreset : class
            => _selectedConnectionPresetOption?.Value?.Content as TConnectionPreset;

        public bool IsSerialSettingsVisible => SelectedConnectionPreset is not null
            && SelectedConnectionPreset.Bus == BusType.Serial && !IsSimulated;

        /// <summary>
        /// Besides needing a TCP bus and no simulation, TCP settings stay hidden for the product
        /// meta whose Id is "pim_001".
        /// </summary>
        public bool IsTcpSettingsVisible => SelectedConnectionPreset is not null
            && SelectedConnectionPreset.Bus == BusType.TCP && !IsSimulated
            && _selectedProductMetaOption.Value.Id != "pim_001";

        /// <summary>
        /// Can be set before OnCreated to preselect a product; OnCreated then looks up the matching
        /// option by reference equality.
        /// </summary>
        public IProductMeta SelectedProductMeta { get; set; }

        public bool IsProductSelectionAvailable { get; set; }

        /// <summary>
        /// Callers set this; FormPropertyFilter reads it to decide whether the "site" field is
        /// shown.
        /// </summary>
        public bool IsSiteSelectionAvailable { get; set; }

        #endregion

        #region Form properties

        [FormProperty("Product", "product",
                ShowIsRequiredText = true,
                Options = typeof(ProductMetaOptions))]
        private SelectableOption<IProductMeta> SelectedProductOption
        {
            get => _selectedProductMetaOption;
            // Saves the product Id under "selected-product" before storing the option, and value
            // must be non-null because value.Value.Id is read unconditionally.
            set
            {
                _appDataServices.User.SetValue("selected-product", value.Value.Id);
                SetPropertyBackingField(
                    ref _selectedProductMetaOption,
                    value,
                    new Action(OnSelectedProductChanged));
            }
        }

        [FormProperty("IsSimulated", "simulation", Id = "is-simulated")]
        public bool IsSimulated
        {
            get => _isSimulated;
            // Toggling simulation swaps which of the connection-preset and product-support-version
            // categories is enabled.
            set => SetPropertyBackingField(
                ref _isSimulated,
                value,
                new Action(UpdateCategoriesAndRefresh));
        }

        [FormProperty("ConnectionMethod", "connection-preset",
                Id = "connection-preset",
                ShowIsRequiredText = true,
                Options = typeof(ConnectionPresetOptions))]
        private SelectableOption<IConnectionPreset> SelectedConnectionPresetOption
        {
            get => _selectedConnectionPresetOption;
            // A preset change only re-evaluates categories; any serial or TCP values already
            // chosen are kept.
            set => SetPropertyBackingField(
                ref _selectedConnectionPresetOption,
                value,
                new Action(OnSelectedConnectionPresetChanged));
        }

        [FormProperty("Product support version", "product-support-version",
                Id = "product-support-version",
                ShowIsRequiredText = true,
                Options = typeof(ProductSupportVersionOptions))]
        private SelectableOption<IProduct> SelectableProductSupportVersionOption
        {
            get => _selectedProductSupportVersionOption;
            set => SetPropertyBackingField(
                ref _selectedProductSupportVersionOption,
                value);
        }

        [FormProperty("Site", "site",
        Id = "site",
        ShowIsRequiredText = false,
        Options = typeof(SiteOptions))]
        private SelectableOption<ISite> SelectedSiteOption
        {
            get => _selectedSiteOption;
            set => SetPropertyBackingField(
                ref _selectedSiteOption,
                value);
        }

        /// <summary>
        /// Shown only when the preset has no Path, and validated against the effective SelectedPort
        /// rather than this option alone.
        /// </summary>
        [FormProperty("Port", "serial",
                Id = "serial-port",
                ShowIsRequiredText = false,
                Options = typeof(PortOptions),
                Validator = typeof(PortValidator))]
        private SelectableOption<string> SelectedPortOption
        {
            get => _selectedPortOption;
            set
            {
                // The port list can be empty, so FirstOrDefault may hand in null; in that case
                // nothing is persisted, but the field is still cleared.
                if (value is not null)
                {
                    _appDataServices.User.SetValue("selected-port", value.Value);
                }
                SetPropertyBackingField(
                    ref _selectedPortOption,
                    value);
            }
        }

        [FormProperty("BaudRate", "serial",
                Id = "serial-baud-rate",
                ShowIsRequiredText = true,
                Options = typeof(BaudRateOptions))]
        private SelectableOption<SerialBaudRate> SelectedBaudRateOption
        {
            get => _selectedBaudRateOption;
            set => SetPropertyBackingField(
                ref _selectedBaudRateOption,
                value);

        }

        [FormProperty("Parity", "serial",
                Id = "serial-parity",
                ShowIsRequiredText = true,
                Options = typeof(ParityOptions))]
        private SelectableOption<SerialParity> ParityOption
        {
            get => _selectedParityOption;
            set => SetPropertyBackingField(
                ref _selectedParityOption,
                value);
        }

        [FormProperty("StopBits", "serial",
                Id = "serial-stop-bits",
                ShowIsRequiredText = true,
                Options = typeof(StopBitsOptions))]
        private SelectableOption<SerialStopBits> StopBitsOption
        {
            get => _selectedStopBitsOption;
            set => SetPropertyBackingField(
                ref _selectedStopBitsOption,
                value);
        }

        [FormProperty("IPAddress", "tcp",
        Id = "tcp-address",
        ShowIsRequiredText = true,
        Validator = typeof(IPAddressValidator))]
        public string TcpIPAddress
        {
            get => _tcpIPAddress;
            set => SetPropertyBackingField(ref _tcpIPAddress, value);

        }

        /// <summary>
        /// The bounds 1 to 65535 are the valid range for a TCP port.
        /// </summary>
        [FormProperty("Port", "tcp",
            Id = "tcp-port",
            ShowIsRequiredText = true,
            MinValue = 1,
            MaxValue = 65535)]
        public int TcpPort
        {
            get => _tcpPort;
            set => SetPropertyBackingField(ref _tcpPort, value);

        }
        #endregion

        #region Validators

        private class IPAddressValidator : FormPropertyValidatorBase<ConnectDeviceDialogViewModel>
        {
            public override IEnumerable<FormPropertyValidation> Validate()
            {
                if (!IPAddress.TryParse(Context.TcpIPAddress, out var ip))
                {
                    yield return new(
                        FormPropertyValidationStatus.Error,
                        Context.Strings.Get("NotAValidIPAddress"));
                }
            }
        }

        /// <summary>
        /// Because it checks SelectedPort, a preset that supplies a Path passes even when no port
        /// option is selected.
        /// </summary>
        private class PortValidator : FormPropertyValidatorBase<ConnectDeviceDialogViewModel>
        {
            public override IEnumerable<FormPropertyValidation> Validate()
            {
                if (Context.SelectedPort.IsNullOrEmpty())
                {
                    yield return new(
                        FormPropertyValidationStatus.Error,
                        Context.Strings.Get("DeviceIsNotConnected"));
                }
            }
        }

        #endregion

        #region Form properties options

        /// <summary>
        /// Each provider returns the current field rather than a copy, so a later reassignment of
        /// the array, as the port poll does, is picked up on the next read.
        /// </summary>
        private class ProductMetaOptions : FormPropertyOptionsProviderBase<ConnectDeviceDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions() => Context._availableProductsMetaOptions;
        }

        private class ConnectionPresetOptions : FormPropertyOptionsProviderBase<ConnectDeviceDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions() => Context._availableConnectionPresetOptions;
        }

        private class PortOptions : FormPropertyOptionsProviderBase<ConnectDeviceDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions() => Context._availablePortsOptions;
        }

        private class SiteOptions : FormPropertyOptionsProviderBase<ConnectDeviceDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions() => Context._availableSiteOptions;
        }

        private class ProductSupportVersionOptions : FormPropertyOptionsProviderBase<ConnectDeviceDialogViewModel>
        {
            protected override IEnumerable<object> GetOptions() => Context._availableProductSupportVersionOptions;
        }

        private class BaudRateOptions : FormPropertyEnumOptionsProvider<ConnectDeviceDialogViewModel, SerialBaudRate>
        {
            /// <summary>
            /// The caption keeps only the digits of the enum member name, so a name containing 9600
            /// shows as 9600, and a name without digits produces an empty caption.
            /// </summary>
            protected override string GetCaption(SerialBaudRate baudRate) =>
                new(baudRate.ToString().Where(char.IsDigit).ToArray());
        }

        private class ParityOptions : FormPropertyEnumOptionsProvider<ConnectDeviceDialogViewModel, SerialParity>
        {
            /// <summary>
            /// Known parity values get localized captions; any other value falls back to the base
            /// provider's caption.
            /// </summary>
            protected override string GetCaption(SerialParity parity) => parity switch
            {
                SerialParity.ParityEven => Context.Strings.Get("Even"),
                SerialParity.ParityOdd => Context.Strings.Get("Odd"),
                SerialParity.ParityNone => Context.Strings.Get("None"),
                _ => base.GetCaption(parity),
            };
        }

        private class StopBitsOptions : FormPropertyEnumOptionsProvider<ConnectDeviceDialogViewModel, SerialStopBits>
        {
            /// <summary>
            /// Uses the same digits-only rule as baud rates.
            /// </summary>
            protected override string GetCaption(SerialStopBits stopBits) =>
                new(stopBits.ToString().Where(char.IsDigit).ToArray());
        }
        #endregion

        #region Methods

        /// <summary>
        /// Requires a selected preset, since SelectedConnectionPreset is dereferenced without a
        /// check. Returns null for Modbus on a bus other than serial or TCP, for PimMonitor on
        /// anything but TCP, and for any other protocol.
        /// </summary>
        public ConnectionMethod CreateConnectionMethod()
        {
            ConnectionMethod connectionMethod = null;
            // This is null for serial presets; for TCP presets, values present in the content
            // override the form, so content with Port 5000 beats a TcpPort of 1234.
            var tcpPreset = GetConnectionPresetAs<TcpConnectionPresetContent>();
            switch (SelectedConnectionPreset.Protocol)
            {
                case ProtocolType.Modbus:
                    switch (SelectedConnectionPreset.Bus)
                    {
                        case BusType.Serial:
                            connectionMethod = new SerialConnectionMethod
                            {
                                Path = SelectedPort,
                                BaudRate = SelectedBaudRate,
                                Parity = SelectedParity,
                                StopBits = SelectedStopBits
                            };
                            break;
                        case BusType.TCP:
                            // The Modbus TCP branch leaves BusType and Protocol at whatever
                            // ConnectionMethod sets by default, whereas the PimMonitor branch
                            // assigns both explicitly.
                            connectionMethod = new TCPConnectionMethod
                            {
                                IPAddress = tcpPreset?.IPAddress ?? TcpIPAddress,
                                Port = tcpPreset?.Port ?? TcpPort
                            };
                            break;
                    }
                    break;
                case ProtocolType.PimMonitor:
                    switch (SelectedConnectionPreset.Bus)
                    {
                        case BusType.TCP:
                            connectionMethod = new TCPConnectionMethod
                            {
                                IPAddress = tcpPreset?.IPAddress ?? TcpIPAddress,
                                Port = tcpPreset?.Port ?? TcpPort,
                                BusType = BusType.TCP,
                                Protocol = ProtocolType.PimMonitor

                            };
                            break;
                    }
                    break;
                default:
                    // An unknown protocol is only logged, and the method returns null.
                    this.LogError($"Unexpected profile protocol:" +
                        $" \"{SelectedConnectionPreset.Protocol}\", no connection method can be created.");
                    break;
            }

            if (connectionMethod is not null)
            {
                // The simulation flag is copied only when a method was actually built.
                connectionMethod.IsSimulated = IsSimulated;
            }

            return connectionMethod;
        }
        #endregion

        #region Virtual methods
        protected override void OnCreated()
        {
            // Product options must exist first, because assigning SelectedProductOption fires
            // OnSelectedProductChanged, which needs SelectedProductMeta to rebuild the presets.
            _availableProductsMetaOptions = _productServices.GetProductMetas()
                .Select(p => new SelectableOption<IProductMeta>(p.Title, p)).ToArray();

            if (SelectedProductMeta is null)
            {
                IsProductSelectionAvailable = true;
                // Restores the last chosen product Id, with "concertor_6020" as the default when
                // nothing is stored.
                var previousSelectedProductId = _appDataServices.User.GetValue("selected-product", "concertor_6020");
                var previousSelectedProduct = _availableProductsMetaOptions
                    .FirstOrDefault(p => p.Value.Id == previousSelectedProductId);

                // If the stored Id no longer matches any product, it tries "concertor_6020" and
                // then the first product; with no products at all this stays null.
                if (previousSelectedProduct is null)
                {
                    previousSelectedProduct = _availableProductsMetaOptions
                    .FirstOrDefault(p => p.Value.Id == "concertor_6020") ?? _availableProductsMetaOptions.FirstOrDefault();
                }

                // The setter persists the Id, sets SelectedProductMeta and rebuilds the presets,
                // plus the versions when the simulator is enabled.
                SelectedProductOption = previousSelectedProduct;
            }
            else
            {
                SelectedProductOption = _availableProductsMetaOptions
                    .FirstOrDefault(p => p.Value == SelectedProductMeta);
            }

            if (SimulatorSettings._.IsEnabled)
            {
                // Task.Run(...).Result blocks the calling thread until the service returns the
                // version list.
                _availableProductSupportVersionOptions = Task.Run(() => _productServices.GetProductSupportAllVersions(SelectedProductMeta)).Result
                    .Select(p => new SelectableOption<IProduct>(p.Version, p)).ToArray();
            }


            _availableSiteOptions = _siteServices
                .GetSites(true)
                .Select(s => new SelectableOption<ISite>(s.DisplayName, s)).ToArray();
            // Preselects the first site, or null when GetSites returns none.
            SelectedSiteOption = _availableSiteOptions.FirstOrDefault();


            _availablePortsOptions = SerialPortHelper.GetSelectableSerialPorts();
            var previousSelectedPort = _appDataServices.User.GetValue("selected-port", "");
            var previousSelectedPortOption = _availablePortsOptions.FirstOrDefault(p => p.Value == previousSelectedPort);
            // Prefers the port saved under "selected-port", then the first available port, then
            // null.
            SelectedPortOption = previousSelectedPortOption ?? _availablePortsOptions.FirstOrDefault();
            // Checks once per second on a pool thread until IsDisposed becomes true; the new list
            // is applied on the UI thread so the fields are only changed there.
            Task.Run(() =>
            {
                while (!IsDisposed)
                {
                    if (SerialPortHelper.NewPortsDetected())
                    {
                        this.LogInfo($"Detecting new serial ports");
                        var availablePortsOptions = SerialPortHelper.GetSelectableSerialPorts();
                        InvokeOnUIThread(() =>
                        {
                            _availablePortsOptions = availablePortsOptions;
                            UpdateCategoriesAndRefresh();
                            // When the list is empty or no longer contains the current selection,
                            // the selection moves to the first port, or to null for an empty list.
                            if (_availablePortsOptions == null || _availablePortsOptions.IsEmpty()
                                    || !_availablePortsOptions.Contains(this.SelectedPortOption))
                            {
                                SelectedPortOption = _availablePortsOptions.FirstOrDefault();
                                NotifyFormPropertyViewModelsChanged();
                            }
                        });
                    }
                    Task.Delay(1000).Wait();
                }
            });
            // Rebuilds presets for the final SelectedProductMeta, then refreshes categories after
            // base.OnCreated so the visibility reflects every selection made above.
            UpdateConnectionPresetsOptions();
            if (SimulatorSettings._.IsEnabled)
            {
                UpdateProductSupportVersionOptions();

            }
            base.OnCreated();
            UpdateCategoriesAndRefresh();
        }
        #endregion

        #region Overriden members
        protected override async Task<string> GetAutomationContextPathAsync()
        {
            return "connect-device-dialog";
        }

        /// <summary>
        /// Returns false to hide any field whose value the current preset already supplies, and
        /// otherwise defers to the base filter. For example, serial content with a Path but a null
        /// BaudRate hides the port field and shows the baud rate field.
        /// </summary>
        protected override bool FormPropertyFilter(IFormProperty formProperty)
        {
            switch (formProperty.Id)
            {
                case "profile":
                    // The "profile" field is shown only when the selected preset has no content.
                    return SelectedConnectionPresetOption?.Value?.Content is null;
                case "site":
                    return IsSiteSelectionAvailable;
                case "is-simulated":
                    return SimulatorSettings._.IsEnabled;
                case "serial-port":
                    if (GetConnectionPresetAs<SerialConnectionPresetContent>()?.Path is not null)
                        return false;
                    break;
                case "serial-baud-rate":
                    if (GetConnectionPresetAs<SerialConnectionPresetContent>()?.BaudRate is not null)
                        return false;
                    break;
                case "serial-parity":
                    if (GetConnectionPresetAs<SerialConnectionPresetContent>()?.Parity is not null)
                        return false;
                    break;
                case "serial-stop-bits":
                    if (GetConnectionPresetAs<SerialConnectionPresetContent>()?.StopBits is not null)
                        return false;
                    break;
                case "tcp-address":
                    if (GetConnectionPresetAs<TcpConnectionPresetContent>()?.IPAddress is not null)
                        return false;
                    break;
                case "tcp-port":
                    if (GetConnectionPresetAs<TcpConnectionPresetContent>()?.Port is not null)
                        return false;
                    break;
            }
            return base.FormPropertyFilter(formProperty);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// The preset picker is disabled while simulating, the version picker is enabled only while
        /// simulating, and the site category is always disabled; Refresh runs last so the view sees
        /// all the flags.
        /// </summary>
        private void UpdateCategoriesAndRefresh()
        {
            SetCategoryIsEnabled("connection-preset", !IsSimulated);
            SetCategoryIsEnabled("serial", IsSerialSettingsVisible);
            SetCategoryIsEnabled("tcp", IsTcpSettingsVisible);
            SetCategoryIsEnabled("product-support-version", IsSimulated);
            SetCategoryIsEnabled("site",false);
            Refresh();
        }

        private void OnSelectedProductChanged()
        {
            // Mirrors the chosen option into SelectedProductMeta, which
            // UpdateConnectionPresetsOptions and the version lookup then read.
            SelectedProductMeta = SelectedProductOption?.Value;
            UpdateConnectionPresetsOptions();
            if (SimulatorSettings._.IsEnabled)
            {
                UpdateProductSupportVersionOptions();
            }
            Refresh();
        }

        private void OnSelectedConnectionPresetChanged()
        {
            UpdateCategoriesAndRefresh();
        }

        private void UpdateConnectionPresetsOptions()
        {
            // Requires a non-null SelectedProductMeta, and localizes each preset title through
            // Strings.Get.
            _availableConnectionPresetOptions = SelectedProductMeta.ConnectionPresets
                .Select(c => new SelectableOption<IConnectionPreset>(Strings.Get(c.Title), c)).ToArray();
            // Selecting the first preset, or null when there are none, fires
            // OnSelectedConnectionPresetChanged and so refreshes the categories.
            SelectedConnectionPresetOption = _availableConnectionPresetOptions.FirstOrDefault();
        }

        private void UpdateProductSupportVersionOptions()
        {
            // Blocks until the service returns, then preselects the first version, or null if the
            // list is empty.
            _availableProductSupportVersionOptions = Task.Run(() => _productServices.GetProductSupportAllVersions(SelectedProductMeta)).Result
               .Select(p => new SelectableOption<IProduct>(p.Version, p)).ToArray();
            SelectableProductSupportVersionOption = _availableProductSupportVersionOptions.FirstOrDefault();
        }
        #endregion
    }
}
