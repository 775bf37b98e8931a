/*
 * A connection backed by a simulator that simulation services find or create during setup. Reads,
 * writes and the serial number come from that simulator, so OnSetupAsync must run before any of
 * them. Dumps read every profile element by name. Raw dumps translate Modbus holding and relay
 * addresses to profile elements through an (address, register type) key, and reverse that on
 * write. When the simulator raises DisconnectRequested, the connection disconnects as lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Json;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Utilities;
using IDeviceRawDumpDefinition = Jaltelio.DST.Framework.IDeviceRawDumpDefinition;

namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    /// <summary>
    /// Simulation connection implementation.
    /// </summary>
    [Export]
    public class SimulatedConnection : Connection
    {
        /// <summary>
        /// This stays null until OnSetupAsync assigns it.
        /// </summary>
        private ISimulator simulator;

        /// <summary>
        /// Indicates the needed simulation services.
        /// </summary>
        [Import(true)]
        private readonly ISimulationServices simulationServices;

        /// <summary>
        /// The simulator behind the connection.
        /// </summary>
        public ISimulator Simulator => simulator;

        /// <inheritdoc />
        public override async Task<DeviceDump> CreateDumpAsync()
        {
            // The dump covers every element in the profile, keyed by element name.
            var elementNames = Profile.Elements.Select(e => e.Name).ToArray();
            var values = await ReadAsync(elementNames);
            // ToDictionary throws if the read returns the same name twice.
            var mappedValues = values.ToDictionary(e => (object) e.Name, e => e.Value);

            return new DeviceDump(DeviceDumpKeyType.String, DeviceDumpValueType.Any, mappedValues);
        }

        /// <inheritdoc />
        public override async Task<JObject> ReadRawDumpContentAsync(IDeviceRawDumpDefinition rawDumpDefinition)
        {
            // Only Modbus raw dumps can be simulated; any other protocol throws.
            if (rawDumpDefinition.Protocol != ProtocolType.Modbus)
            {
                throw new Exception("Currently no support simulated raw dumps for other protocols than Modbus.");
            }

            // The cast throws InvalidCastException if a Modbus definition is not a
            // ModbusDeviceRawDumpDefinition.
            var modbusRawDumpDefinition = (ModbusDeviceRawDumpDefinition) rawDumpDefinition;

            // An element's key uses Address unless it is default, then AddressStart. For example,
            // Address default with AddressStart 40 on Holding gives (40, Holding). Grouping keeps
            // the first element per key, so shared addresses don't make ToDictionary throw.
            var elementsByAddressAndType = Profile.Elements.OfType<ModbusDeviceElement>()
                .GroupBy(e => (e.Address != default ? e.Address : e.AddressStart, e.RegType))
                .ToDictionary(g => g.Key, g => g.First());

            // Fetch affected elements names

            var affectedElementNames = new List<string>();

            // Holding definitions match Holding elements, while relay definitions below match Coil
            // elements.
            foreach (var definition in modbusRawDumpDefinition.Holding)
            {
                if (elementsByAddressAndType.TryGetValue((definition.Address, ModbusRegisterType.Holding), out var element))
                {
                    affectedElementNames.Add(element.Name);
                }
            }

            foreach (var definition in modbusRawDumpDefinition.Relay)
            {
                if (elementsByAddressAndType.TryGetValue((definition.Address, ModbusRegisterType.Coil), out var element))
                {
                    affectedElementNames.Add(element.Name);
                }
            }

            // Only the elements matched to requested addresses are read, in one batch.
            var values = await ReadAsync(affectedElementNames);
            var valuesByName = values.ToDictionary(v => v.Name);

            // Generate contents

            var holding = new List<ModbusDeviceRawDumpRegisterContract>();

            foreach (var definition in modbusRawDumpDefinition.Holding)
            {
                // An entry is emitted only when the address maps to an element, a value came back
                // for it, and that value converts to ushort. Otherwise the address is left out, so
                // the result can hold fewer entries than requested.
                if (elementsByAddressAndType.TryGetValue((definition.Address, ModbusRegisterType.Holding), out var element) && valuesByName.TryGetValue(element.Name, out var value) && ConversionHelper.TryConvert(out ushort rawVal, value.Value))
                {
                    holding.Add(new ModbusDeviceRawDumpRegisterContract { Address = definition.Address, Value = rawVal});
                }
            }

            var relay = new List<ModbusDeviceRawDumpRegisterContract>();

            foreach (var definition in modbusRawDumpDefinition.Relay)
            {
                if (elementsByAddressAndType.TryGetValue((definition.Address, ModbusRegisterType.Coil), out var element) && valuesByName.TryGetValue(element.Name, out var value) && ConversionHelper.TryConvert(out ushort rawVal, value.Value))
                {
                    relay.Add(new ModbusDeviceRawDumpRegisterContract { Address = definition.Address, Value = rawVal});
                }
            }

            // Both lists are serialized into the same contract shape that WriteRawDumpContentAsync
            // deserializes.
            return JsonHelper.ToJObject(new ModbusDeviceRawDumpContentContract { Holding = holding.ToArray(), Relay = relay.ToArray() });
        }

        /// <inheritdoc />
        public override async Task WriteRawDumpContentAsync(JObject content)
        {
            // This reads the contract shape that ReadRawDumpContentAsync produces.
            var rawDump = content.ToObject<ModbusDeviceRawDumpContentContract>();

            // This uses the same address keying as ReadRawDumpContentAsync, so a dump read back
            // maps to the same elements.
            var elementsByAddressAndType = Profile.Elements.OfType<ModbusDeviceElement>()
                .GroupBy(e => (e.Address != default ? e.Address : e.AddressStart, e.RegType))
                .ToDictionary(g => g.Key, g => g.First());

            var valuesToWrite = new List<DeviceElementValue>();

            // Holding and Relay pass through OrEmpty before looping.
            foreach (var definition in rawDump.Holding.OrEmpty())
            {
                if (elementsByAddressAndType.TryGetValue((definition.Address, ModbusRegisterType.Holding), out var element))
                {
                    // The raw register value is written under the element name. Addresses with no
                    // matching element are ignored.
                    valuesToWrite.Add(new DeviceElementValue(element.Name, definition.Value));
                }
            }

            foreach (var definition in rawDump.Relay.OrEmpty())
            {
                if (elementsByAddressAndType.TryGetValue((definition.Address, ModbusRegisterType.Coil), out var element))
                {
                    valuesToWrite.Add(new DeviceElementValue(element.Name, definition.Value));
                }
            }

            // All matched values are written in a single call.
            await WriteAsync(valuesToWrite.ToArray());
        }

        /// <inheritdoc />
        protected override async Task<string> ReadSerialNumberAsync()
        {
            // This depends on OnSetupAsync having assigned the simulator.
            return simulator.SerialNumber;
        }

        /// <inheritdoc />
        protected override async Task<DeviceElementValue[]> OnReadAsync(IEnumerable<string> deviceElementNames, CancellationToken ct = default)
        {
            // Reads go straight to the simulator.
            return await simulator.ReadValuesAsync(deviceElementNames);
        }

        /// <inheritdoc />
        protected override async Task<Dictionary<string, bool>> OnWriteAsync(DeviceElementValue[] values)
        {
            // The simulator reports success per element name.
            return await simulator.WriteValuesAsync(values);
        }

        /// <summary>
        /// Setups instance, creating the simulator.
        /// </summary>
        /// <returns></returns>
        protected override async Task OnSetupAsync()
        {
            // Attempt to find an existing simulator with the serial number.

            var simulator = await simulationServices.GetSimulatorAsync(Method.SerialNumber);

            // If not found create a new one

            simulator ??= await simulationServices.CreateSimulatorAsync(Method.SimulatorName, Profile.ProductId);

            // Save simulator for future use and subscribe to DisconnectRequested event.

            this.simulator = simulator;
            // Storing the simulator's serial number lets a later setup with the same Method find
            // this simulator through GetSimulatorAsync instead of creating a new one.
            Method.SerialNumber = simulator.SerialNumber;
            // The simulator can end the connection through this event.
            this.simulator.DisconnectRequested += HandleDisconnectRequested;
        }

        /// <summary>
        /// Disconnects when the simulator requests it.
        /// </summary>
        private async void HandleDisconnectRequested(object sender, EventArgs e)
        {
            // A simulator-initiated disconnect is reported as a lost connection.
            await DisconnectAsync(DeviceDisconnectionReason.DeviceConnectionLost);
        }
    }
}
