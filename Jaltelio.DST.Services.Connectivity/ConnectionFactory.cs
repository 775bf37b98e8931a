/*
 * Turns a product and a connection method into a ready Connection. The product's version selects a
 * communication profile, and the method and profile then pick a concrete connection type from one
 * of four injected composition factories. SetupAsync is called on the result before it is
 * returned. Simulated methods take precedence over the protocol; Modbus gets an adapter or serial
 * RTU connection and PimMonitor a Pim connection. Unsupported protocols or bus types raise
 * ConnectivityException.
 */
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Services.Connectivity.Modbus;
using Jaltelio.DST.Services.Connectivity.Pim;
using System;
using Jaltelio.DST.Services.Connectivity.Simulation;

namespace Jaltelio.DST.Services.Connectivity
{
    /// <summary>
    /// Registered as a singleton, so one instance and its injected factories serve all callers.
    /// </summary>
    [Export(LifeStyle = ComponentLifeStyle.Singleton)]
    internal class ConnectionFactory
    {
        [Import(true)] private readonly IProfileServices profileServices;

        [Import(true)] private readonly ModbusRTUConnectionFactory modbusRtuConnectionFactory;
        [Import(true)] private readonly ModbusAdapterConnectionFactory modbusAdapterConnectionFactory;
        [Import(true)] private readonly SimulatedConnectionFactory simulatedConnectionFactory;
        [Import(true)] private readonly PimConnectionFactory pimConnectionFactory;

        [Export]
        public class ModbusRTUConnectionFactory : CompositionFactory<ModbusRTUConnection>
        {
            public ModbusRTUConnectionFactory() : base(null) { }
        }

        [Export]
        public class ModbusAdapterConnectionFactory : CompositionFactory<ModbusAdapterConnection>
        {
            public ModbusAdapterConnectionFactory() : base(null) { }
        }

        [Export]
        public class SimulatedConnectionFactory : CompositionFactory<SimulatedConnection>
        {
            public SimulatedConnectionFactory() : base(null) { }
        }

        [Export]
        public class PimConnectionFactory : CompositionFactory<PimConnection>
        {
            public PimConnectionFactory() : base(null) { }
        }

        /// <summary>
        /// Fails with ConnectivityException when the product has no version or no profile exists
        /// for that version. Cancellation is checked between lookup, creation and setup, but
        /// SetupAsync itself takes no token.
        /// </summary>
        public async Task<Connection> CreateConnectionAsync(IProduct product, ConnectionMethod method, CancellationToken ct)
        {
            if (product.Version == null)
            {
                throw new ConnectivityException("The product does not have a product version.");
            }

            Profile profile = await profileServices.GetProfileByVersionAsync(product.Id, product.Version);
            if (profile == null)
            {
                throw new ConnectivityException("There is no communication profile version \""
                    + product.Version + "\".");
            }

            ct.ThrowIfCancellationRequested();

            Connection connection = CreateConnection(method, profile);

            ct.ThrowIfCancellationRequested();

            await connection.SetupAsync(product, profile, method);

            return connection;
        }

        private Connection CreateConnection(ConnectionMethod method, Profile profile)
        {
            // Simulated methods get a simulated connection whatever protocol the profile names.
            if (method.IsSimulated)
            {
                return CreateSimulatedConnection(profile);
            }

            switch (profile.Protocol)
            {
                case ProtocolType.Modbus:
                    return CreateModbusConnection(method, profile);

                case ProtocolType.PimMonitor:
                    return CreatePimMonitorConnection(method, profile);

                default:
                    throw new ConnectivityException($"There is no support for the protocol \"{profile.Protocol}\" yet.");
            }
        }

        private Connection CreateModbusConnection(ConnectionMethod method, Profile profile)
        {
            // The adapter connection reuses the primary connection's modbusDevice instead of
            // opening its own; the method must be an AdapterConnectionMethod whose
            // PrimaryConnection is a ModbusConnection, or the casts throw InvalidCastException.
            if (method.Type == ConnectionMethodType.Adapter)
            {
                var modbusAdapterConnection = modbusAdapterConnectionFactory.Create();
                modbusAdapterConnection.modbusDevice = ((ModbusConnection)((AdapterConnectionMethod)method).PrimaryConnection).modbusDevice;
                return modbusAdapterConnection;
            }
            else
            {
                // The bus comes from the profile, not from the method's BusType, and only Serial
                // is handled.
                switch (profile.Bus)
                {
                    case BusType.Serial:
                        return modbusRtuConnectionFactory.Create();

                    default:
                        throw new ConnectivityException($"There is no support for the bus type \"{profile.Bus}\" yet.");
                }
            }
        }

        private Connection CreatePimMonitorConnection(ConnectionMethod method, Profile profile)
        {
            try
            {
                return pimConnectionFactory.Create();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private Connection CreateSimulatedConnection(Profile profile)
        {
            return simulatedConnectionFactory.Create();
        }
    }
}
