/*
 * Opens a serial port for the connection method and wraps it in a Modbus RTU master, which the
 * base class uses for every read and write. Validation checks, before connecting, that the method
 * is a serial method and that its port name exists. Disconnecting disposes the master, and the
 * parameterless overload also closes the port. When a device does not respond, localized recovery
 * steps are added to the failure reasons.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Framework;
using Jaltelio.DST.IO.Ports;
using System.Threading;
using System;
using Modbus.IO;
using Modbus.Serial;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Services.Connectivity.Modbus
{
    [Export]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated by the IOC")]
    public class ModbusRTUConnection : ModbusConnection
    {
        #region Imports

        [Import(true)]
        private readonly SerialPortManager _portManager;

        [Import(true)]
        private readonly ILanguageServices _languageServices;

        #endregion Imports

        #region Properties

        /// <summary>
        /// This is null when the base method is not a SerialConnectionMethod, and OnValidateAsync
        /// rejects that case.
        /// </summary>
        public SerialConnectionMethod Method => base.Method as SerialConnectionMethod;

        #endregion

        #region Implementation

        protected override Task OnConnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                this.LogInfo("Opening serial port for Modbus RTU connection.");
                var port = _portManager.GetPort(Method);
                // Timeouts come from the RTU settings in milliseconds, rounded to whole numbers,
                // and are applied before the port is opened.
                port.ReadTimeout = ModbusRTUSettings._.ReadTimeout.TotalMilliseconds.RoundToInt();
                port.WriteTimeout = ModbusRTUSettings._.WriteTimeout.TotalMilliseconds.RoundToInt();
                port.Open();

                // Assigning the master here is what enables the base class's register reads and
                // writes.
                modbusDevice = global::Modbus.Device.ModbusSerialMaster.CreateRtu(new SerialPortAdapter(port));
            }
            catch (UnauthorizedAccessException e)
            {
                // Both kinds of open failure are reported as PortAlreadyInUse, marked with whether
                // this is an adapter connection.
                this.LogError($"Unable to open port: \"{Method.Path}\". Reason: {e.Message}");

                throw new DeviceConnectionFailedException(DeviceConnectionFailure.PortAlreadyInUse)
                {
                    IsAdapter = IsAdapterConnection
                };
            }
            catch (InvalidOperationException e)
            {
                this.LogError($"Unable to open port: \"{Method.Path}\". Reason: {e.Message}");

                throw new DeviceConnectionFailedException(DeviceConnectionFailure.PortAlreadyInUse)
                {
                    IsAdapter = IsAdapterConnection
                };
            }

            return Task.CompletedTask;
        }

        protected override async Task OnDisconnectAsync(DeviceDisconnectionReason reason)
        {
            // This overload leaves the serial port open and only disposes the master.
            this.modbusDevice?.Dispose();
            this.modbusDevice = null;
        }

        protected override async Task OnDisconnectAsync()
        {
            // The port for the same method is fetched from the manager and closed before the
            // master is disposed.
            var port = _portManager.GetPort(Method);
            port.Close();
            this.modbusDevice?.Dispose();
            this.modbusDevice = null;
            
        }

        protected override async Task OnValidateAsync()
        {
            await base.OnValidateAsync();

            if (Method == null)
            {
                throw new ConnectivityException("The connection method is not compatible with a serial connection");
            }

            // The method's path must match one of the serial port names that are currently
            // present.
            if (!SerialPortHelper.GetPortNames().Contains(Method.Path))
            {
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.PortNotFound);
            }
        }

        public override string[] GetCommunicationFailureReasons(DeviceConnectionFailure failure)
        {
            var reasons = base.GetCommunicationFailureReasons(failure).ToList();

            if (failure == DeviceConnectionFailure.NotResponding)
            {
                // These four localized steps are added, in this order, only for NotResponding.
                // They are the reasons attached to the exception raised after a repeated read
                // timeout.
                reasons.Add(_languageServices.GetString("DisconnectPcm"));
                reasons.Add(_languageServices.GetString("PowerToggleDrive"));
                reasons.Add(_languageServices.GetString("ConnectPcm"));
                reasons.Add(_languageServices.GetString("PressOk"));
            }

            return reasons.ToArray();
        }

        #endregion Implementation
    }
}
