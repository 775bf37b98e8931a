/*
 * Talks to a PIM device over a TCP text link. OnConnectAsync opens the socket within a timeout and
 * greets the device, and it fails the connection unless the greeting succeeds. After that, element
 * reads, writes, dumps and logs become request lines, each answered by one reply line.
 * RequestAsync repeats a request while the device answers PENDING, and Request performs one
 * exchange and splits the reply into status and value. The client, reader and writer are shared
 * state behind one lock that keeps each request together with its reply; CloseClient clears them,
 * after which every request fails with IOException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Services.Connectivity.Pim.Log;

namespace Jaltelio.DST.Services.Connectivity.Pim
{
    /// <summary>
    /// Connection to a PIM device over the "PIM monitor" link: one text line per request and per reply on a TCP socket.
    /// Requests: "HELLO", "READ type key index", "WRITE type key index value", "LOG logType" (index "-" when none, "*" for a range).
    /// Replies: "OK [value]", "PENDING" (asked again later) or "ERROR [message]"; a log reply "OK count" is followed by count rows,
    /// their fields separated by tabs.
    /// </summary>
    [Export]
    public class PimConnection : Connection
    {
        /// <summary>
        /// Used both as the wait for the TCP connect and as the socket send and receive timeouts.
        /// </summary>
        private const int TimeoutMilliseconds = 5000;
        /// <summary>
        /// The first attempt plus up to 20 retries, 100 ms apart, means at most 21 requests and
        /// about 2 s of waiting before a PENDING reply is handed back as it is.
        /// </summary>
        private const int PendingRetryCount = 20;
        private static readonly TimeSpan PendingRetryDelay = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Guards client, reader and writer, and keeps each request line together with its reply
        /// lines so that concurrent callers cannot interleave on the stream.
        /// </summary>
        private readonly object syncRoot = new object();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public TCPConnectionMethod Method => base.Method as TCPConnectionMethod;

        protected override async Task OnValidateAsync()
        {
            await base.OnValidateAsync();

            if (Method == null)
            {
                throw new ConnectivityException("The connection method is not compatible with a PIM monitor connection");
            }
        }

        protected override async Task OnConnectAsync(CancellationToken cancellationToken)
        {
            // Only a successful HELLO reply changes this value. Every other path ends in the
            // failure branch below.
            PimConnectionResult result = PimConnectionResult.NoConnection;
            try
            {
                this.LogInfo($"Opening PIM monitor connection to {Method.IPAddress}:{Method.Port}.");
                client = new TcpClient();
                Task connecting = client.ConnectAsync(Method.IPAddress, Method.Port);
                // If the delay finishes first, whether after 5 s or because the token was
                // cancelled, the wait is reported as a TimeoutException. That exception is caught
                // below and ends as NotResponding.
                if (await Task.WhenAny(connecting, Task.Delay(TimeoutMilliseconds, cancellationToken)) != connecting)
                {
                    throw new TimeoutException("The PIM device does not answer.");
                }
                // Awaiting the finished connect task rethrows its failure, such as a
                // SocketException, so that failure reaches the catch filter.
                await connecting;

                // These timeouts apply to the synchronous ReadLine and WriteLine in Request. A
                // device that stops answering makes the read throw IOException after 5 s instead
                // of blocking.
                client.ReceiveTimeout = TimeoutMilliseconds;
                client.SendTimeout = TimeoutMilliseconds;
                var stream = client.GetStream();
                // UTF8Encoding(false) writes no byte order mark, so the first bytes the device
                // receives are the HELLO text itself.
                reader = new StreamReader(stream, new UTF8Encoding(false));
                // Lines end with "\n" only, whatever the platform default is. AutoFlush sends each
                // request at once, before ReadLine starts waiting for the reply.
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };

                // "OK CONFIGURED" gives ConfiguredPimConnected, and any other OK reply, such as a
                // bare "OK", gives CleanPimConnected. ERROR, or PENDING after all retries, leaves
                // NoConnection.
                var hello = await RequestAsync("HELLO");
                if (hello.MonitorResponseType == MonitorResponseType.Success)
                {
                    result = hello.Value == "CONFIGURED" ? PimConnectionResult.ConfiguredPimConnected : PimConnectionResult.CleanPimConnected;
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is TimeoutException)
            {
                // Only I/O, socket and timeout failures are turned into a logged connection
                // failure. Other exceptions leave the method as they are, without reaching
                // CloseClient.
                this.LogError($"Unable to connect to PIM device at {Method.IPAddress}:{Method.Port}. Reason: {e.Message}");
            }

            if (result == PimConnectionResult.NoConnection)
            {
                // The half-opened socket is released first, so later requests fail with
                // "connection is closed" instead of using it.
                CloseClient();
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.NotResponding);
            }

            this.LogInfo($"PIM monitor connection opened: {result}.");
        }

        protected override async Task OnDisconnectAsync(DeviceDisconnectionReason reason)
        {
            CloseClient();
        }

        protected override async Task OnDisconnectAsync()
        {
            CloseClient();
        }

        protected override async Task<DeviceElementValue[]> OnReadAsync(IEnumerable<string> deviceElementNames, CancellationToken ct = default)
        {
            var values = new List<DeviceElementValue>();
            // GetElements drops names missing from the profile and elements that are not PIM
            // monitor elements. Those names get no entry in the result.
            foreach (var element in GetElements(deviceElementNames))
            {
                // Cancellation is only checked between elements. A request already sent runs until
                // its reply arrives or times out.
                ct.ThrowIfCancellationRequested();

                // For example, an element with index 3 sends "READ <type> <key> 3", a range
                // element sends "*" and a plain one sends "-".
                var response = await RequestAsync($"READ {element.PropertyType} {element.Key} {GetIndexText(element)}");
                if (response.MonitorResponseType != MonitorResponseType.Success)
                {
                    this.LogError($"Unable to read element: {element.Name}. Reply: {response.MonitorResponseType} {response.Value}");
                    // A failed element is logged and skipped, so the returned array can be shorter
                    // than the list of names.
                    continue;
                }

                // Text values stay text; the others are numbers.
                var isText = Product.DeviceElements?.FirstOrDefault(d => d.Name == element.Name)?.ValueType == DeviceElementValueType.String;
                // A range reply "1.5,2,x" gives the object[] {1.5, 2.0, "x"}. A plain reply "42"
                // gives the double 42.0, and a reply that is not a number stays a string.
                values.Add(new DeviceElementValue(element.Name, isText ? response.Value
                    : element.IsRange ? response.Value.Split(',').Select(ParseValue).ToArray() : ParseValue(response.Value)));
            }

            return values.ToArray();
        }

        protected override async Task<Dictionary<string, bool>> OnWriteAsync(DeviceElementValue[] values)
        {
            var results = new Dictionary<string, bool>();
            foreach (var value in values)
            {
                // The element is looked up on its own, so a name outside the profile still gets a
                // false entry in the results.
                var element = GetElements(new[] { value.Name }).FirstOrDefault();
                if (element == null)
                {
                    this.LogError($"Unable to write element: {value.Name}. It is not in the profile.");
                    results.Add(value.Name, false);
                    continue;
                }

                // FormatValue joins array values with commas, so {1, 2.5} is sent as "1,2.5".
                var response = await RequestAsync($"WRITE {element.PropertyType} {element.Key} {GetIndexText(element)} {FormatValue(value.Value)}");
                if (response.MonitorResponseType != MonitorResponseType.Success)
                {
                    this.LogError($"Failed to write value: {value.Value} to element: {value.Name}. Reply: {response.MonitorResponseType} {response.Value}");
                }

                // Only an OK reply counts as written; PENDING after all retries counts as a
                // failure. Because Add is used, a name given twice throws ArgumentException.
                results.Add(value.Name, response.MonitorResponseType == MonitorResponseType.Success);
            }

            return results;
        }

        public override async Task<DeviceDump> CreateDumpAsync()
        {
            // Reads every element of the profile through the base ReadAsync and keys the dump by
            // element name.
            var values = await ReadAsync(Profile.Elements.Select(e => e.Name).ToArray());

            return new DeviceDump(DeviceDumpKeyType.String, DeviceDumpValueType.Any, values.ToDictionary(v => (object)v.Name, v => v.Value));
        }

        public override async Task<JObject> ReadRawDumpContentAsync(IDeviceRawDumpDefinition rawDumpDefinition)
        {
            var values = await ReadAsync(Profile.Elements.Select(e => e.Name).ToArray());

            return new JObject(values.Select(v => new JProperty(v.Name, JToken.FromObject(v.Value))));
        }

        public override async Task WriteRawDumpContentAsync(JObject content)
        {
            // JSON arrays become object[], so range elements are written back with comma-separated
            // values. Other tokens become single values.
            await WriteAsync(content.Properties().Select(p => new DeviceElementValue(p.Name, p.Value is JArray ? p.Value.ToObject<object[]>() : p.Value.ToObject<object>())).ToArray());
        }

        public override IEnumerable<LogItem> GetLogs(string logType, LogColumn[] columns)
        {
            // The log type name is matched to PimLogType without regard to case. An unknown name,
            // or a closed connection, gives an empty result instead of an exception.
            if (!IsConnected || !Enum.TryParse(logType, true, out PimLogType pimLogType))
            {
                this.LogError($"Unable to read log: {logType}.");
                return Enumerable.Empty<LogItem>();
            }

            MonitorResponse<string[][]> response;
            // GetLogs is synchronous and calls Request directly, so a PENDING reply is not retried
            // here. The lock stays held while all rows are read, so no other request can slip
            // between the count and its rows.
            lock (syncRoot)
            {
                response = ReadLog(pimLogType);
            }

            if (response.MonitorResponseType != MonitorResponseType.Success)
            {
                this.LogError($"Unable to read log: {logType}. Reply: {response.MonitorResponseType}");
                return Enumerable.Empty<LogItem>();
            }

            // Alarm and Event logs get their own row types. Every other log type is read as data
            // rows.
            switch (pimLogType)
            {
                case PimLogType.Alarm:
                    return response.Value.Select(row => new PimAlarmLogRow(row, columns)).ToArray();
                case PimLogType.Event:
                    return response.Value.Select(row => new PimEventLogRow(row, columns)).ToArray();
                default:
                    return response.Value.Select(row => new PimDataLogRow(row, columns)).ToArray();
            }
        }

        #region Helpers

        private IEnumerable<PimMonitorDeviceElement> GetElements(IEnumerable<string> elementNames)
        {
            return elementNames.Where(Profile.HasElement).Select(n => Profile[n]).OfType<PimMonitorDeviceElement>();
        }

        /// <summary>
        /// Sends a request, asking again while the device answers that it is pending.
        /// </summary>
        private async Task<MonitorResponse<string>> RequestAsync(string request)
        {
            // The attempt counter runs from 0 to PendingRetryCount inclusive. Each pass does one
            // full exchange.
            for (var attempt = 0; ; attempt++)
            {
                MonitorResponse<string> response;
                // The lock covers a single exchange only. It is released during the delay, so
                // other requests can run between retries.
                lock (syncRoot)
                {
                    response = Request(request);
                }

                // After the last retry, the PENDING response itself is returned. Callers treat it
                // like any other non-success.
                if (response.MonitorResponseType != MonitorResponseType.Pending || attempt == PendingRetryCount)
                {
                    return response;
                }

                await Task.Delay(PendingRetryDelay);
            }
        }

        private MonitorResponse<string> Request(string request)
        {
            if (writer == null)
            {
                throw new IOException("The PIM monitor connection is closed.");
            }

            writer.WriteLine(request);
            // ReadLine returns null at end of stream, which means the device closed the socket.
            var reply = reader.ReadLine() ?? throw new IOException("The PIM device closed the connection.");

            // The reply is split at the first space. "OK 12.5" gives status "OK" and value "12.5",
            // "ERROR bad key" gives value "bad key", and "PENDING" has no space, so its value is
            // empty.
            var separator = reply.IndexOf(' ');
            var status = separator < 0 ? reply : reply.Substring(0, separator);
            var value = separator < 0 ? string.Empty : reply.Substring(separator + 1);

            switch (status)
            {
                case "OK":
                    return MonitorResponse<string>.Completed(value);
                case "PENDING":
                    return MonitorResponse<string>.Pending();
                // Any status other than OK and PENDING, including an unexpected one, is treated as
                // an error carrying the rest of the line.
                default:
                    return MonitorResponse<string>.Error(value);
            }
        }

        private MonitorResponse<string[][]> ReadLog(PimLogType logType)
        {
            // The enum name becomes the request, for example "LOG Alarm".
            var response = Request("LOG " + logType);
            if (response.MonitorResponseType != MonitorResponseType.Success)
            {
                return MonitorResponse<string[][]>.Error();
            }

            // The OK value is the row count, parsed invariantly: "OK 3" means three more lines
            // follow. A value that is not an integer throws FormatException.
            var rows = new string[int.Parse(response.Value, CultureInfo.InvariantCulture)][];
            for (var i = 0; i < rows.Length; i++)
            {
                // Each row is split at tabs. If the stream ends before all counted rows arrive,
                // IOException is thrown.
                rows[i] = (reader.ReadLine() ?? throw new IOException("The PIM device closed the connection.")).Split('\t');
            }

            return MonitorResponse<string[][]>.Completed(rows);
        }

        private static string GetIndexText(PimMonitorDeviceElement element)
        {
            // A range element sends "*", an indexed one sends its index (IsIndexed requires Index
            // to have a value), and any other element sends "-".
            return element.IsRange ? "*" : element.IsIndexed ? element.Index.Value.ToString(CultureInfo.InvariantCulture) : "-";
        }

        private static object ParseValue(string text)
        {
            // The text is parsed invariantly as a floating-point number: "1e3" gives 1000.0. Text
            // such as "1,5" fails to parse and is returned unchanged as a string.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (object)text;
        }

        private static string FormatValue(object value)
        {
            if (value is Array values)
            {
                return string.Join(",", values.Cast<object>().Select(FormatValue));
            }

            // Numbers are written with invariant formatting, so 2.5 becomes "2.5" whatever the
            // machine's culture. A null value becomes an empty string.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private void CloseClient()
        {
            lock (syncRoot)
            {
                // The fields are cleared under the lock so that Request sees the closed state and
                // throws instead of using disposed streams.
                client?.Close();
                client = null;
                reader = null;
                writer = null;
            }
        }

        #endregion
    }
}
