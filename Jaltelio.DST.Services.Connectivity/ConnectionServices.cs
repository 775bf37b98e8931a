/*
 * Turns stored connection-method contracts into typed ConnectionMethod objects and opens
 * connections through the imported factory. ConnectAsync asks the factory to build a connection
 * for the product and method, checks for cancellation, then awaits the connection's own
 * ConnectAsync before returning it. CreateConnectionMethod picks a subclass from the contract
 * type, copies the fields specific to that type, then copies the fields all methods share.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Contracts;
    using Jaltelio.DST.Ioc;

    [Export(typeof(IConnectionServices), LifeStyle = ComponentLifeStyle.Singleton)]
    internal class ConnectionServices : IConnectionServices
    {
        [Import(true)]
        private readonly ConnectionFactory connectionFactory = null;

        /// <inherit-doc/>
        public async Task<IConnection> ConnectAsync(IProduct product, ConnectionMethod method, CancellationToken ct = default)
        {
            // Create connection
            var connection = await this.connectionFactory.CreateConnectionAsync(product, method, ct);
            // Checking here means a cancel that arrives while the factory runs stops before any
            // connect attempt; the connection already created is not disposed in this method.
            ct.ThrowIfCancellationRequested();

            // Connection
            await connection.ConnectAsync(ct);

            return connection;
        }

        public ConnectionMethod CreateConnectionMethod(ConnectionMethodContract contract)
        {
            ConnectionMethod method = null;
            switch (contract.Type)
            {
                case ConnectionMethodType.Serial:
                    method = new SerialConnectionMethod()
                    {
                        Path = contract.Serial.Path,
                        BaudRate = contract.Serial.BaudRate,
                        Parity = contract.Serial.Parity,
                        StopBits = contract.Serial.StopBits,
                    };
                    break;
                case ConnectionMethodType.TCP:
                    method = new TCPConnectionMethod()
                    {
                        Port = contract.Tcp.Port,
                        IPAddress = contract.Tcp.IPAddress,
                    };
                    break;
                case ConnectionMethodType.Adapter:
                    // No fields are read from the contract for adapters, so PrimaryConnection
                    // stays null.
                    method = new AdapterConnectionMethod();
                    break;
                default:
                    // Types other than Serial, TCP and Adapter throw, so the shared fields below
                    // are only ever set on a non-null method.
                    throw new Exception($"Unknown connection method type: \"{contract.Type}\".");
            }

            method.IsSimulated = contract.IsSimulated;
            method.SerialNumber = contract.SerialNumber;
            method.SimulatorName = contract.SimulatorName;
            method.Protocol = contract.Protocol;
            method.BusType = contract.BusType;

            return method;
        }
    }
}
