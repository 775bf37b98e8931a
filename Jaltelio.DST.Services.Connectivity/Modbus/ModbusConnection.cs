/*
 * Reads and writes Modbus device elements through a shared master that a derived connection sets
 * up. GetRanges groups the requested profile elements into ranges of neighbouring registers that
 * share a Modbus id and register type, so each range is read with one request.
 * ReadRawValueRangeAsync sends the request that matches the register type and retries once after a
 * timeout. Writing an element reads its whole range, merges the new value into one register, then
 * writes every register of the range back one at a time. The raw dump methods skip elements and
 * move single holding registers and coils to and from JSON.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Json;
using Jaltelio.DST.Framework.Contracts;
using System;
using System.Threading;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Services.Connectivity.Modbus
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated by the IOC")]
    public abstract class ModbusConnection : Connection
    {
        /// <summary>
        /// This stays null until a derived connection assigns it while connecting, as the RTU
        /// connection does. Every read, write and file transfer here goes through it, so the
        /// connection must be open first.
        /// </summary>
        protected internal global::Modbus.Device.IModbusMaster modbusDevice;

        [Import(true)] protected readonly IProfileServices ProfileServices;

        public byte ModbusId
        {
            get
            {
                // If the profile content is not ModbusProfileContent, or its id is null, the id
                // falls back to 1. Elements and raw dump entries that carry no id of their own use
                // this id.
                ModbusProfileContent content = Profile.Content as ModbusProfileContent;

                return content?.ModbusId ?? 1;
            }
        }

        public override async Task<DeviceDump> CreateDumpAsync()
        {

            // The dump covers every element in the profile, and all of their ranges are read with
            // no cancellation token.
            var elementNames = Profile.Elements.Select(e => e.Name).ToArray();

            ModbusTransmissionRange[] ranges = GetRanges(elementNames);

            var rawValuesByAddress = new Dictionary<object, object>();

            foreach (var range in ranges)
            {
                var rawValues = await ReadRawValuesAsync(
                    range.ModbusId, range.RegisterType, range.AddressStart, range.RegisterSize, default);

                for (var i = 0; i < rawValues.Length; i++)
                {
                    // Keys are boxed ushort addresses, so a range at 100 with size 3 stores keys
                    // 100, 101 and 102. If two ranges cover the same address, the value from the
                    // later range replaces the earlier one.
                    rawValuesByAddress[(ushort)(range.AddressStart + i)] = rawValues[i];
                }
            }

            return new DeviceDump(
                DeviceDumpKeyType.Address16,
                DeviceDumpValueType.Bits16,
                rawValuesByAddress);
        }

        public override async Task<JObject> ReadRawDumpContentAsync(IDeviceRawDumpDefinition rawDumpDefinition)
        {
            // Passing any other definition type throws InvalidCastException.
            var modbusRawDumpDefinition = (ModbusDeviceRawDumpDefinition) rawDumpDefinition;

            var holdingRegisterContracts = new List<ModbusDeviceRawDumpRegisterContract>();
            foreach (var register in modbusRawDumpDefinition.Holding)
            {
                this.LogDebug($"Reading raw value Address: {register?.Address}, ModbusId: {register?.ModbusId}");

                // An entry without its own id is read from the profile's ModbusId.
                var modbusId = register.ModbusId ?? ModbusId;

                // Each entry reads one holding register, and a read error ends the whole method
                // instead of skipping the entry.
                var rawValues = await ReadRawValuesAsync(modbusId, ModbusRegisterType.Holding, register.Address, 1, default);
                // Entries whose read returns no values are left out, not stored with a default
                // value.
                if (!rawValues.IsEmpty())
                {
                    holdingRegisterContracts.Add(new ModbusDeviceRawDumpRegisterContract
                    {
                        Address = register.Address,
                        Value = rawValues[0],
                        ModbusId = modbusId
                    });
                }
            }

            var relayRegisterContracts = new List<ModbusDeviceRawDumpRegisterContract>();
            // Relay entries are read as coils, and each coil arrives as 0 or 1.
            foreach (var register in modbusRawDumpDefinition.Relay)
            {
                var modbusId = register.ModbusId ?? ModbusId;

                var rawValues = await ReadRawValuesAsync(modbusId, ModbusRegisterType.Coil, register.Address, 1, default);
                if (!rawValues.IsEmpty())
                {
                    relayRegisterContracts.Add(new ModbusDeviceRawDumpRegisterContract
                    {
                        Address = register.Address,
                        Value = rawValues[0],
                        ModbusId = modbusId
                    });
                }
            }

            var modbusContentContract = new ModbusDeviceRawDumpContentContract
            {
                Holding = holdingRegisterContracts.ToArray(),
                Relay = relayRegisterContracts.ToArray(),
            };

            return modbusContentContract.ToJObject();
        }

        protected override async Task OnVerifyConnectionAsync()
        {
            await base.OnVerifyConnectionAsync();

            // Write-only elements cannot be read, so the first readable element of the product is
            // used as the probe.
            string elementName = Product.DeviceElements.FirstOrDefault(
                    e => e.Access != DeviceElementAccess.WriteOnly)?.Name;

            // A product with no readable element is not treated as a failure; verification ends
            // with a warning.
            if (elementName == null)
            {
                this.LogWarning("Found no device element for: " + Product.Meta.Title + ". Unable to perform connection test.");
                return;
            }

            try
            {
                this.LogDebug("Verifying connection for: " + Product.Meta.Title + ".");
                DeviceElementValue[] values = await ReadAsync(new[] { elementName });
                if (!values.Any())
                {
                    this.LogError(Product.Meta.Title + " do not respond.");
                    throw new DeviceConnectionFailedException(DeviceConnectionFailure.NotResponding);
                }
                this.LogDebug("Connection has been verified for: " + Product.Meta.Title + ".");
            }
            catch (Exception e)
            {
                // The catch also receives the NotResponding exception thrown for an empty result.
                // Every failure, empty or thrown, therefore leaves as a new NotResponding
                // exception without the original exception attached.
                this.LogError(Product.Meta.Title + " do not respond. " + e.Message);
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.NotResponding);
            }
        }

        public override async Task WriteRawDumpContentAsync(JObject content)
        {
            // The JSON may leave out Holding or Relay, and each null array is skipped.
            var contract = content.ToObject<ModbusDeviceRawDumpContentContract>();

            if (contract.Holding != null)
            {
                foreach (var holding in contract.Holding)
                {
                    // Each entry is sent as its own single-register write, using the profile's
                    // ModbusId when the entry has none.
                    await WriteRawValuesAsync(holding.ModbusId ?? ModbusId, ModbusRegisterType.Holding, holding.Address, new[] { holding.Value });
                }
            }
            if (contract.Relay != null)
            {
                foreach (var relay in contract.Relay)
                {
                    // Relay values go to coils, and any nonzero value switches the coil on.
                    await WriteRawValuesAsync(relay.ModbusId ?? ModbusId, ModbusRegisterType.Coil, relay.Address, new[] { relay.Value });
                }
            }
        }


        public void WriteFile(byte? modbusId, ushort fileIndex, byte[] data, int delay, int? recordMaxSizeInBytes = null, Action<int, int> progressCallback = null)
        {
            // The profile's ModbusId is used when no id is given, and the other arguments go to
            // the master unchanged.
            modbusDevice.WriteFile(modbusId ?? ModbusId, fileIndex , data , delay, recordMaxSizeInBytes, progressCallback);
        }

        public byte[] ReadFile(byte slaveAddress, ushort fileIndex, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct)
        {
            // Unlike WriteFile, this method needs the slave address and passes it straight through
            // with no fallback.
            return modbusDevice.ReadFile(slaveAddress, fileIndex, recordLength, numberOfRecords, progress, ct);
        }

        #region Implementation

        protected override async Task<DeviceElementValue[]> OnReadAsync(IEnumerable<string> deviceElementNames, CancellationToken ct = default)
        {
            // Names that are not in the profile produce no range, so they are missing from the
            // result and raise no error.
            ModbusTransmissionRange[] ranges = GetRanges(deviceElementNames);

            var elementValues = new List<DeviceElementValue>();
            foreach (var range in ranges)
            {
                // The caller's token goes to this read, but the single retry after a timeout does
                // not use it.
                var rawValues = await ReadRawValuesAsync(range.ModbusId, range.RegisterType, range.AddressStart, range.RegisterSize, ct);
                // MapReadValues returns null only for a null array. The raw value at position i
                // belongs to address AddressStart + i and is converted by every element at that
                // address.
                var mappedValues = range.MapReadValues(rawValues);

                if (mappedValues != null)
                {
                    var readValues = mappedValues
                        .Select(p => new DeviceElementValue(p.Key.Name, p.Value))
                        .ToArray();

                    elementValues.AddRange(readValues);
                }
            }

            return elementValues?.ToArray();
        }

        protected override async Task<Dictionary<string, bool>> OnWriteAsync(DeviceElementValue[] values)
        {
            var results = new Dictionary<string, bool>();
            foreach (var value in values)
            {
                var success = await WriteSingleValueAsync(value);
                // WriteSingleValueAsync returns false instead of throwing, so the loop continues
                // after a failed write. Two values with the same name make Add throw
                // ArgumentException.
                results.Add(value.Name, success);
            }

            return results;
        }


        public async Task<bool> IsRegisterValidAsync(byte modbusId, ModbusRegisterType registerType, ushort address)
        {
            try
            {
                // Any exception means the register is treated as invalid. This includes a slave
                // exception and the NotResponding exception raised after a retried timeout.
                await ReadRawValueAsync(modbusId, registerType, address);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public async Task<ushort[]> ReadRawValueAsync(byte modbusId, ModbusRegisterType registerType, ushort address, CancellationToken ct = default)
        {
            // The array normally holds one value, or none for an unsupported register type.
            return await ReadRawValuesAsync(modbusId, registerType, address, 1, ct);
        }

        #endregion

        #region Helpers

        private async Task<ushort[]> ReadRawValuesAsync(byte modbusId, ModbusRegisterType registerType, ushort address, ushort registerCount, CancellationToken ct = default)
        {
            // Read the raw values 1 at a time.
            if (modbusId == 248)
            {
                // For Modbus id 248, each register is requested on its own and all requests run
                // concurrently. The captured index puts the results back in address order. For
                // example, address 20 with count 3 returns the values of 20, 21 and 22 in that
                // order, whichever finishes first.
                return (await Task.WhenAll(Enumerable.Range(0, registerCount)
                        .Select(async i =>
                        {
                            var index = i;
                            var rawValues =
                                await ReadRawValueRangeAsync(modbusId, registerType, (ushort)(address + i), 1, ct);
                            return new { index, items = rawValues };
                        })))
                    .OrderBy(item => item.index)
                    .SelectMany(item => item.items)
                    .ToArray();
            }

            // Every other id reads the whole range with one request.
            return await ReadRawValueRangeAsync(modbusId,registerType, address, registerCount, ct);
        }

        private async Task<ushort[]> ReadRawValueRangeAsync(byte modbusId, ModbusRegisterType registerType, ushort address, ushort registerCount, CancellationToken ct = default)
        {
            try
            {
                switch (registerType)
                {
                    case ModbusRegisterType.Holding:
                        return await modbusDevice.ReadHoldingRegistersAsync(modbusId, address, registerCount, ct);

                    case ModbusRegisterType.Coil:
                        // Coils come back as bools and are mapped to 1 or 0, so every register
                        // type yields ushort values.
                        return (await modbusDevice.ReadCoilsAsync(modbusId, address, registerCount, ct)).Select(b => b ? (ushort)1 : (ushort)0).ToArray();

                    case ModbusRegisterType.AnalogIn:
                        return await modbusDevice.ReadInputRegistersAsync(modbusId, address, registerCount, ct);

                    case ModbusRegisterType.DigitalIn:
                        return (await modbusDevice.ReadInputsAsync(modbusId, address, registerCount, ct)).Select(b => b ? (ushort)1 : (ushort)0).ToArray();

                    default:
                        // An unknown register type is only logged, and the method then returns an
                        // empty array.
                        this.LogError($"Unexpected ModbusRegisterType: {registerType}.");
                        break;
                }
            }
            catch (TimeoutException e)
            {
                // A timeout is logged, and the same request is sent once more without the
                // cancellation token.
                this.LogError("Failed to read raw values from Modbus connection. " +
                              $"Modbus id: {modbusId}, type: {registerType}, address: {address}, count: {registerCount}. Reason: {e.Message}");

                // Try one last time
                try
                {
                    switch (registerType)
                    {
                        case ModbusRegisterType.Holding:
                            return await modbusDevice.ReadHoldingRegistersAsync(modbusId, address, registerCount, default);

                        case ModbusRegisterType.Coil:
                            return (await modbusDevice.ReadCoilsAsync(modbusId, address, registerCount, default)).Select(b => b ? (ushort)1 : (ushort)0).ToArray();

                        case ModbusRegisterType.AnalogIn:
                            return await modbusDevice.ReadInputRegistersAsync(modbusId, address, registerCount, default);

                        case ModbusRegisterType.DigitalIn:
                            return (await modbusDevice.ReadInputsAsync(modbusId, address, registerCount, default)).Select(b => b ? (ushort)1 : (ushort)0).ToArray();

                        default:
                            this.LogError($"Unexpected ModbusRegisterType: {registerType}.");
                            break;
                    }
                }
                catch (TimeoutException)
                {
                    // A second timeout becomes NotResponding with this connection's failure
                    // reasons attached. Other exceptions from the retry pass up unlogged, because
                    // sibling catch clauses never see exceptions thrown inside a catch block.
                    throw new DeviceConnectionFailedException(DeviceConnectionFailure.NotResponding) { Reasons = GetCommunicationFailureReasons(DeviceConnectionFailure.NotResponding) };
                }
            }
            catch (global::Modbus.SlaveException e)
            {
                this.LogError("Failed to read raw values from Modbus connection. " +
                              $"Modbus id: {modbusId}, type: {registerType}, address: {address}, count: {registerCount}, " +
                              $"function code: {e.FunctionCode}, slave address: {e.SlaveAddress}, slave exception code: {e.SlaveExceptionCode}. Reason: {e.Message}");
                // The device's function code and exception code are logged before the exception is
                // rethrown.
                throw;
            }
            catch (Exception e)
            {
                this.LogError("Failed to read raw values from Modbus connection. " +
                              $"Modbus id: {modbusId}, type: {registerType}, address: {address}, count: {registerCount}. Reason: {e.Message}");
                throw;
            }

            return new ushort[0];
        }

        private async Task<bool> WriteSingleValueAsync(DeviceElementValue value)
        {
            try
            {
                var rawValuesByAddress = new Dictionary<ushort, ushort>();

                // There is usually one range, since only one element name is passed in.
                ModbusTransmissionRange[] ranges = GetRanges(new[] { value.Name });

                // These values doesn't follow the standard register get functionality
                bool isMeasureMode = false;
                // This element's value is never merged: zero is written to the start address of
                // each of its ranges, whatever value was passed.
                if (value.Name == "PcmSlaveOptibusMode")
                {
                    isMeasureMode = true;
                }

                if (isMeasureMode)
                {
                    foreach (var range in ranges)
                    {
                        await WriteRawValuesAsync(range.ModbusId, range.RegisterType, range.AddressStart, new ushort[] { 0 });
                    }
                    return true;
                }

                foreach (var range in ranges)
                {
                    // All registers in the ranges are read first, so registers shared with other
                    // elements keep their contents when the range is written back.
                    var rawValues = await ReadRawValuesAsync(
                        range.ModbusId, range.RegisterType, range.AddressStart, range.RegisterSize);

                    for (var i = 0; i < rawValues.Length; i++)
                    {
                        rawValuesByAddress.Add((ushort)(range.AddressStart + i), rawValues[i]);
                    }
                }

                // The cast throws if the profile element is not a ModbusDeviceElement, and the
                // catch below turns that into false.
                var element = (ModbusDeviceElement)Profile[value.Name];

                // The raw value to update
                var rawValue = rawValuesByAddress[element.Address];
                // ToWritable receives both the current raw value and the element value and returns
                // the register's new raw value. Only the register at the element's own address
                // changes.
                rawValue = element.ToWritable(rawValue, value.Value);

                // Update the raw values to write
                rawValuesByAddress[element.Address] = rawValue;

                // Write all registers
                foreach (var range in ranges)
                {
                    // Every register of the range is rewritten, changed or not. For example, a
                    // range at 40 with size 2 writes both 40 and 41 even when only 41 changed.
                    var rawValues = new ushort[range.RegisterSize];
                    for (var i = 0; i < range.RegisterSize; i++)
                    {
                        rawValues[i] = rawValuesByAddress[(ushort)(range.AddressStart + i)];
                    }

                    await WriteRawValuesAsync(range.ModbusId, range.RegisterType, range.AddressStart, rawValues);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure in reading, mapping or writing is logged and returned as false
                // instead of being thrown.
                this.LogError($"Failed to write value: {value.Value} to element: {value.Name}. Reason: {e.Message}");

                return false;
            }
        }

        public async Task WriteRawValueAsync(byte modbusId, ModbusRegisterType registerType, ushort address, ushort rawValue)
        {
            await WriteRawValuesAsync(modbusId, registerType, address, new[] { rawValue });
        }

        private async Task WriteRawValuesAsync(byte modbusId, ModbusRegisterType registerType, ushort address, ushort[] rawValues)
        {
            this.LogDebug($"Writing register values: [{rawValues.ToCsv(false)}] to {registerType} register on address {address}.");

            try
            {
                switch (registerType)
                {
                    case ModbusRegisterType.Holding:
                        // Each value goes out as its own single-register write at consecutive
                        // addresses. For example, [7, 8] at address 30 writes 7 to 30 and 8 to 31.
                        for (var i = 0; i < rawValues.Length; i++)
                        {
                            modbusDevice.WriteSingleRegister(modbusId, (ushort)(address + i), rawValues[i]);
                        }
                        break;

                    case ModbusRegisterType.Coil:
                        for (var i = 0; i < rawValues.Length; i++)
                        {
                            // A nonzero raw value switches the coil on, and zero switches it off.
                            modbusDevice.WriteSingleCoil(modbusId, (ushort)(address + i), rawValues[i] != 0);
                        }
                        break;

                    default:
                        // Input registers and discrete inputs are never written; the attempt is
                        // only logged and no exception is raised.
                        this.LogError($"No support for writing value to modbus register of type: {registerType}.");
                        break;
                }
            }
            catch (Exception e)
            {
                this.LogError($"Failed to write raw values to Modbus connection. Reason: {e.Message}");
                throw;
            }
        }

        private ModbusTransmissionRange[] GetRanges(IEnumerable<string> elementNames)
        {
            var ranges = new List<ModbusTransmissionRange>();

            // Names are put into a set before they are matched against profile elements, so
            // duplicate names add nothing.
            var indexedElementNames = elementNames.ToSet();
            var indexedElements = Profile.Elements.Cast<ModbusDeviceElement>().Where(e => indexedElementNames.Contains(e.Name));
            // Sorting by address lets a range grow by appending the next address.
            var sortedElements = indexedElements.OrderBy(e => e.Address).ToArray();
            for (var index = 0; index < sortedElements.Length; index++)
            {
                var element = sortedElements[index];

                // Adapter products get one range per element. Otherwise an element joins the first
                // range whose TryAdd accepts it, which needs the same Modbus id, the same register
                // type, and an address inside the range or next to it. For example, holding
                // elements at 10, 11, 11 and 13 give a range at 10 with size 2 holding three
                // elements, and a range at 13 with size 1.
                var isAdded = !Product.IsAdapter && ranges.Any(r => r.TryAdd(element));
                if (!isAdded)
                {
                    // An element without its own id falls back to the profile's ModbusId, the same
                    // way TryAdd resolves ids.
                    ranges.Add(new ModbusTransmissionRange(ModbusId, element.ModbusId ?? ModbusId, element));
                }
            }

            return ranges.ToArray();
        }

        #endregion
    }
}
