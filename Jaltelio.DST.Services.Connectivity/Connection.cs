/*
 * Provides the shared lifecycle for a device connection: SetupAsync stores the product, profile
 * and method and runs the subclass setup and validation hooks, then ConnectAsync opens the link,
 * verifies it, checks the device identity and reads its serial number. Reads and writes go through
 * ReadInternalAsync and WriteInternalAsync, which call the abstract OnReadAsync and OnWriteAsync
 * and, when a log directory path is set, record each batch under its UTC time. A failed read or
 * write disconnects the connection before the exception is rethrown. Disconnecting with a reason
 * raises Disconnected and writes the recorded batches to two CSV files.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.IO;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Connectivity
{
    public abstract class Connection : IConnection, ILoggable
    {
        /// <summary>
        /// Read batches keyed by the UTC time they were returned; filled only while read/write
        /// logging is enabled and emptied after each dump.
        /// </summary>
        private readonly Dictionary<DateTime, DeviceElementValue[]> readLogValues = new Dictionary<DateTime, DeviceElementValue[]>();
        private readonly Dictionary<DateTime, DeviceElementValue[]> writeLogValues = new Dictionary<DateTime, DeviceElementValue[]>();

        /// <summary>
        /// Directory for the CSV read/write logs; logging is on exactly when this is non-null, see
        /// isReadWriteLogEnabled.
        /// </summary>
        private readonly string readWriteLogDirectoryPath = null;

        /// <summary>
        /// Must run before ConnectAsync, since identification and serial reads use Product and
        /// ToContract uses Profile and Method. The properties are assigned first so OnSetupAsync
        /// and OnValidateAsync can read them, and validation runs after setup.
        /// </summary>
        public async Task SetupAsync(IProduct product, Profile profile, ConnectionMethod method)
        {
            Product = product;
            Profile = profile;
            Method = method;

            await OnSetupAsync();
            await OnValidateAsync();
        }

        /// <summary>
        /// Builds a transport-neutral description of the connection; only Serial and TCP methods
        /// get a type-specific section, and for any other Type both Serial and Tcp stay unset.
        /// </summary>
        public virtual ConnectionContract ToContract()
        {
            ConnectionMethodContract CreateConnectionMethodContract()
            {
                ConnectionMethodContract contract = new ConnectionMethodContract();

                contract.IsSimulated = Method.IsSimulated;
                contract.SerialNumber = Method.SerialNumber;
                contract.SimulatorName = Method.SimulatorName;

                contract.Type = Method.Type;
                contract.Protocol = Method.Protocol;
                contract.BusType = Method.BusType;

                switch (Method.Type)
                {
                    case ConnectionMethodType.Serial:
                        {
                            // The cast relies on Method.Type matching the concrete method class; a
                            // mismatch throws InvalidCastException.
                            SerialConnectionMethod method = (SerialConnectionMethod)Method;
                            contract.Serial = new SerialConnectionMethodContract
                            {
                                Path = method.Path,
                                BaudRate = method.BaudRate,
                                Parity = method.Parity,
                                StopBits = method.StopBits,
                            };
                        }
                        break;

                    case ConnectionMethodType.TCP:
                        {
                            TCPConnectionMethod method = (TCPConnectionMethod)Method;
                            contract.Tcp = new TcpConnectionMethodContract
                            {
                                Port = method.Port,
                                IPAddress = method.IPAddress,
                            };
                        }
                        break;
                }

                return contract;
            }

            ConnectionContract contract = new ConnectionContract();

            contract.ProfileName = Profile.Name;
            contract.Method = CreateConnectionMethodContract();

            return contract;
        }

        /// <summary>
        /// The base connection reports no reasons; subclasses can override it to turn a failure
        /// into readable text.
        /// </summary>
        public virtual string[] GetCommunicationFailureReasons(DeviceConnectionFailure failure)
        {
            return new string[0];
        }

        public event AsyncEventHandler<ConnectionDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Does nothing when already connected. Any step after OnConnectAsync that fails or is
        /// cancelled sends the connection through the catch below.
        /// </summary>
        public async Task ConnectAsync(CancellationToken ct = default)
        {
            if (IsConnected)
            {
                return;
            }

            try
            {
                await OnConnectAsync(ct);

                // Set before verification and identification so that a failure in either lets the
                // catch's DisconnectAsync pass its IsConnected check and close the link; if
                // OnConnectAsync itself throws, IsConnected is still false and that
                // DisconnectAsync returns at once without raising Disconnected.
                IsConnected = true;
                ct.ThrowIfCancellationRequested();

                try
                {
                    // IsVerifying is true only while OnVerifyConnectionAsync runs; the finally
                    // clears it even when verification throws.
                    IsVerifying = true;
                    await OnVerifyConnectionAsync();
                }
                finally
                {
                    IsVerifying = false;
                }
                // Identification runs before the serial read, so a product mismatch or a missing
                // identification value aborts the connect before any serial number is stored.
                await PerformIdentificationAsync(ct);

                SerialNumber = await ReadSerialNumberAsync();
            }
            catch
            {
                // Any failure, including cancellation, disconnects with reason InvalidConnection
                // (raising Disconnected if the link had been marked open), and the original
                // exception is then rethrown.
                await DisconnectAsync(DeviceDisconnectionReason.InvalidConnection);
                throw;
            }
        }

        /// <summary>
        /// Full teardown: the subclass hook gets the reason, IsConnected is cleared before
        /// Disconnected is raised so handlers see the closed state, and logged batches are written
        /// last. ErrorMessage in the event args is null here.
        /// </summary>
        public async Task DisconnectAsync(DeviceDisconnectionReason reason)
        {
            if (!IsConnected)
            {
                return;
            }

            await OnDisconnectAsync(reason);

            IsConnected = false;

            await Disconnected.RaiseAsync(this, new ConnectionDisconnectedEventArgs(reason, null));

            if (isReadWriteLogEnabled)
            {
                DumpReadWriteLogs();
            }
        }

        /// <summary>
        /// Quiet variant: calls the parameterless hook and clears IsConnected, but neither raises
        /// Disconnected nor dumps the read/write logs.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (!IsConnected)
            {
                return;
            }

            await OnDisconnectAsync();

            IsConnected = false;
        }

        /// <summary>
        /// Returns an empty array instead of throwing when not connected. On failure
        /// OnReadErrorAsync runs first (by default logging and disconnecting with
        /// DeviceConnectionLost), then the exception reaches the caller.
        /// </summary>
        public async Task<DeviceElementValue[]> ReadAsync(IEnumerable<string> deviceElementNames)
        {
            if (!IsConnected)
            {
                return new DeviceElementValue[0];
            }

            try
            {
                return await ReadInternalAsync(deviceElementNames);
            }
            catch (Exception exception)
            {
                await OnReadErrorAsync(exception);
                throw;
            }
        }

        /// <summary>
        /// Mirrors ReadAsync: an empty dictionary when not connected, and on failure
        /// OnWriteErrorAsync runs before the exception is rethrown. The result maps element names
        /// to the success flags produced by OnWriteAsync.
        /// </summary>
        public async Task<Dictionary<string, bool>> WriteAsync(DeviceElementValue[] values)
        {
            if (!IsConnected)
            {
                return new Dictionary<string, bool>();
            }

            try
            {
                return await WriteInternalAsync(values);
            }
            catch (Exception exception)
            {
                await OnWriteErrorAsync(exception);
                throw;
            }
        }

        /// <summary>
        /// Skips the IsConnected check of ReadAsync, so ConnectAsync can use it while identifying
        /// the device. A null result is passed through unlogged; otherwise a copy of the batch is
        /// recorded under the current UTC time.
        /// </summary>
        protected async Task<DeviceElementValue[]> ReadInternalAsync(IEnumerable<string> deviceElementNames, CancellationToken ct = default)
        {
            var read = await OnReadAsync(deviceElementNames, ct);

            if (isReadWriteLogEnabled)
            {
                if (read != null)
                {
                    readLogValues.Add(DateTime.UtcNow, read.ToArray());
                }
            }

            return read;
        }

        /// <summary>
        /// The batch is recorded before OnWriteAsync runs, so the write log holds the requested
        /// values even for writes that then fail.
        /// </summary>
        protected async Task<Dictionary<string, bool>> WriteInternalAsync(DeviceElementValue[] values)
        {
            if (isReadWriteLogEnabled)
            {
                writeLogValues.Add(DateTime.UtcNow, values.ToArray());
            }

            return await OnWriteAsync(values);
        }

        /// <summary>
        /// The default hooks do nothing; subclasses override the ones their transport needs.
        /// </summary>
        protected virtual async Task OnValidateAsync() { }
        protected virtual async Task OnConnectAsync(CancellationToken cancellationToken) { }
        protected virtual async Task OnDisconnectAsync(DeviceDisconnectionReason reason) { }
        protected virtual async Task OnDisconnectAsync() { }
        protected virtual async Task OnSetupAsync() { }
        protected virtual async Task OnVerifyConnectionAsync() { }
        /// <summary>
        /// Default read-error handling logs and disconnects with DeviceConnectionLost, which raises
        /// Disconnected; ReadAsync rethrows afterwards.
        /// </summary>
        protected virtual async Task OnReadErrorAsync(Exception exception)
        {
            this.LogError("Failed to read elements from connection. Reason: " + exception.Message);

            await DisconnectAsync(DeviceDisconnectionReason.DeviceConnectionLost);
        }

        protected virtual async Task OnWriteErrorAsync(Exception exception)
        {
            this.LogError("Failed to write elements to connection. Connection will be disconnected. Reason: " + exception.Message);

            await DisconnectAsync(DeviceDisconnectionReason.DeviceConnectionLost);
        }

        protected abstract Task<DeviceElementValue[]> OnReadAsync(IEnumerable<string> deviceElementNames, CancellationToken ct = default);
        protected abstract Task<Dictionary<string, bool>> OnWriteAsync(DeviceElementValue[] values);

        public abstract Task<DeviceDump> CreateDumpAsync();

        public abstract Task<JObject> ReadRawDumpContentAsync(IDeviceRawDumpDefinition rawDumpDefinition);

        public abstract Task WriteRawDumpContentAsync(JObject content);

        /// <summary>
        /// Becomes true once OnConnectAsync succeeds and false only through the DisconnectAsync
        /// overloads.
        /// </summary>
        public bool IsConnected { get; private set; }

        public IProduct Product { get; private set; }

        public Profile Profile { get; private set; }

        public ConnectionMethod Method { get; private set; }

        /// <summary>
        /// Null until ConnectAsync or ReloadSerialNumber reads it; also null when the product has
        /// no serial formatting or a required element came back without a value.
        /// </summary>
        public string SerialNumber { get; private set; }

        public bool IsAdapterConnection => Method is AdapterConnectionMethod;

        public bool IsVerifying { get; private set; }


        /// <summary>
        /// Skipped unless the product defines both an identification pattern and a formatting
        /// string. Every identification element must return a non-null value, else
        /// UnableToReadIdentificationValues is thrown. Values are taken in the order the read
        /// returned them and passed to string.Format; for example "{0}.{1}" with values 4 and 12
        /// gives "4.12". The pattern is wrapped as ^(...)$, so it must match the whole string,
        /// including every branch of an alternation such as "A|B".
        /// </summary>
        private async Task PerformIdentificationAsync(CancellationToken ct)
        {
            if (String.IsNullOrEmpty(Product.Identification))
            {
                return;
            }

            if (Product.IdentificationFormatting == null)
            {
                return;
            }

            var elements = await ReadInternalAsync(Product.IdentificationDeviceElementNames, ct);

            ct.ThrowIfCancellationRequested();

            foreach (var elementName in Product.IdentificationDeviceElementNames)
            {
                var element = elements.FirstOrDefault(v => v.Name == elementName);
                if (element?.Value == null)
                {
                    this.LogError("Unable to read device element: \"" + elementName + "\" which is required for the identification of product:  \"" +
                        Product.Meta.Title + "\" (" + Product.Id + ").");

                    throw new DeviceConnectionFailedException(DeviceConnectionFailure.UnableToReadIdentificationValues) { IsAdapter = IsAdapterConnection };
                }
            }

            object[] values = elements.Select(p => p.Value).ToArray();
            string identification = string.Format(Product.IdentificationFormatting, values);
            Regex identificationRegex = new Regex("^(" + Product.Identification + ")$");
            if (!identificationRegex.IsMatch(identification))
            {
                this.LogError("The identification read from the device: \"" + identification + "\" does not match the expected identification: \"" +
                    Product.Identification + "\" for the product: \"" + Product.Meta.Title + "\" (" + Product.Id + ").");

                throw new DeviceConnectionFailedException(DeviceConnectionFailure.ProductMismatch) { Identification = identification, IsAdapter = IsAdapterConnection };
            }
        }

        /// <summary>
        /// Returns null when there is no serial formatting. With NoSerialNumber set, the text of
        /// the first read value is returned (empty string when that value is null) without checking
        /// element names. Otherwise every missing element is logged before null is returned, and
        /// the values are formatted in read order.
        /// </summary>
        protected virtual async Task<string> ReadSerialNumberAsync()
        {
            if (Product.SerialNumberFormatting == null)
            {
                return null;
            }

            var serials = await ReadInternalAsync(Product.SerialNumberDeviceElementNames);
            if (Product.NoSerialNumber)
            {
                return serials[0]?.Value?.ToString() ?? String.Empty;
            }

            bool failed = false;
            foreach (var elementName in Product.SerialNumberDeviceElementNames)
            {
                var element = serials.FirstOrDefault(v => v.Name == elementName);
                if (element?.Value == null)
                {
                    this.LogError("Unable to read device element: \"" + elementName + "\" which is required for the serial number.");

                    failed = true;
                }
            }

            if (failed)
            {
                return null;
            }

            object[] values = serials.Select(p => p.Value).ToArray();
            string serial = string.Format(Product.SerialNumberFormatting, values);

            return serial;
        }

        /// <remarks>Method runtime is dependent on hardware response latency</remarks>
        public async Task<string> ReloadSerialNumber()
        {
            // Overwrites the stored SerialNumber, so a failed read replaces a previous value with
            // null.
            SerialNumber = await ReadSerialNumberAsync();
            return SerialNumber;
        }

        /// <summary>
        /// Returns null when there is no version formatting or a required element is missing, and
        /// "Unknown" when the read or conversion throws; that exception is not rethrown, but
        /// OnReadErrorAsync still runs, which by default disconnects. Each value is converted to
        /// int before formatting, so "{0}.{1}" with values 2 and 7 yields "2.7".
        /// </summary>
        public virtual async Task<string> GetSoftwareVersionAsync()
        {
            var softwareVersion = "Unknown";
            try
            {
                if (Product.SoftwareVersionFormatting == null)
                {
                    return null;
                }

                var versions = await ReadInternalAsync(Product.SoftwareVersionDeviceElementNames);

                bool failed = false;
                foreach (var elementName in Product.SoftwareVersionDeviceElementNames)
                {
                    var version = versions.FirstOrDefault(v => v.Name == elementName);
                    if (version?.Value == null)
                    {
                        this.LogError("Unable to read device element: \"" + elementName + "\" which is required for the serial number.");

                        failed = true;
                    }
                }

                if (failed)
                {
                    return null;
                }

                object[] values = versions.Select(p => (object)ConversionHelper.Convert<int>(p.Value)).ToArray();
                softwareVersion = string.Format(Product.SoftwareVersionFormatting, values);
            }
            catch (Exception ex)
            {
                await OnReadErrorAsync(ex);
            }

            return softwareVersion;
        }

        private bool isReadWriteLogEnabled => readWriteLogDirectoryPath != null;

        /// <summary>
        /// Writes both logs into the directory, created if absent, as "&lt;UTC time&gt; read.csv"
        /// and "&lt;UTC time&gt; write.csv", then clears the batches so the next session starts
        /// empty.
        /// </summary>
        private void DumpReadWriteLogs()
        {
            var dir = DirectoryHelper.Get(readWriteLogDirectoryPath).Ensure();

            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH-mm-ss");

            DumpLog(dir.GetFile(timestamp + " read.csv"), readLogValues);
            DumpLog(dir.GetFile(timestamp + " write.csv"), writeLogValues);

            readLogValues.Clear();
            writeLogValues.Clear();
        }

        /// <summary>
        /// Columns are the distinct element names across all batches, sorted; each row is the batch
        /// time followed by one cell per column, blank when that batch lacks the name. For batches
        /// {A=1} and {B=2} the rows are "t1,1,," and "t2,,2,", each ending in a comma.
        /// </summary>
        private void DumpLog(FileInfo file, Dictionary<DateTime, DeviceElementValue[]> logValues)
        {
            var elementNames = logValues.Values.SelectMany(v => v).Select(v => v.Name).Distinct().OrderBy(n => n).ToArray();

            var sb = new StringBuilder();

            sb.Append("Timestamp,");
            sb.AppendLine(elementNames.ToCsv(","));

            foreach (var log in logValues)
            {
                sb.Append(log.Key);
                sb.Append(",");

                foreach (var name in elementNames)
                {
                    var value = log.Value.FirstOrDefault(v => v.Name == name);
                    if (value != null)
                    {
                        sb.Append(value.Value);
                    }
                    sb.Append(",");
                }

                sb.AppendLine();
            }

            file.Write(sb.ToString());
        }

        /// <summary>
        /// The base connection has no logs to offer; subclasses may override it.
        /// </summary>
        public virtual IEnumerable<LogItem> GetLogs(string logType, LogColumn[] columns)
        {
            return Enumerable.Empty<LogItem>();
        }
    }
}
