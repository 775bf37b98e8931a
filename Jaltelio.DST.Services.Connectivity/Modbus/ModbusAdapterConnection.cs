using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Services.Connectivity.Modbus
{
    /// <summary>
    /// Modbus connection to an adapter (PCM) on the line of the device it is used with: it talks through the master of that
    /// device's (primary) connection.
    /// </summary>
    [Export]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated by the IOC")]
    public class ModbusAdapterConnection : ModbusConnection
    {
        /// <summary>
        /// Null when the base method is not an AdapterConnectionMethod, which makes validation fail
        /// with AdapterNotAvailable.
        /// </summary>
        public AdapterConnectionMethod Method => base.Method as AdapterConnectionMethod;

        protected override async Task OnValidateAsync()
        {
            await base.OnValidateAsync();

            // The primary must be a Modbus connection that is still connected, because its master
            // is borrowed.
            if (!(Method?.PrimaryConnection is ModbusConnection primaryConnection) || !primaryConnection.IsConnected)
            {
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.AdapterNotAvailable)
                {
                    IsAdapter = true
                };
            }
        }

        protected override async Task OnConnectAsync(CancellationToken cancellationToken)
        {
            // Shares the primary's master instead of opening a port of its own.
            modbusDevice = ((ModbusConnection)Method.PrimaryConnection).modbusDevice;
        }

        // The master belongs to the primary connection: it is left open.
        protected override async Task OnDisconnectAsync(DeviceDisconnectionReason reason)
        {
            modbusDevice = null;
        }

        protected override async Task OnDisconnectAsync()
        {
            // Same as the overload with a reason: only the borrowed reference is dropped.
            modbusDevice = null;
        }
    }
}
