/*
 * Runs a local helper HTTP server process on the loopback address and wraps its endpoints for the
 * rest of the program. Initialize picks a free port and stops servers left from earlier runs, both
 * through ports remembered in user app data and by killing processes by name. It then launches the
 * executable, records the new port and starts a background self-check. The public methods build
 * URLs from _baseUrl, which only Initialize sets, and send them through the WebRequest helpers
 * below; these turn any transport failure into HttpException. Dispose and the finalizer stop the
 * server once a port has been assigned.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Jaltelio.DST.AppData;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Domain.Device;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Services
{
    /// <summary>
    /// Exported as a singleton under IImcAPIServices and as itself, so the whole program shares one
    /// port, one base URL and one server process.
    /// </summary>
    [Export(typeof(IImcAPIServices), AsSelf = true, LifeStyle = ComponentLifeStyle.Singleton)]
    public class ImcAPIServices : IImcAPIServices, ILoggable, IDisposable
    {
        /// <summary>
        /// Zero until Initialize assigns a port; Dispose and the finalizer treat any nonzero value
        /// as a sign that a server may need stopping.
        /// </summary>
        private int _port;
        private string _baseUrl;

        [Import(true)]
        private readonly IContentServices _contentServices;
        [Import(true)]
        private readonly IAppDataServices _appDataServices;

        /// <summary>
        /// Returned by GetAvailablePort only when asking the OS for a free port throws.
        /// </summary>
        private readonly int _defaultPort = 8001;
        private readonly string _loopBackAddress = "http://127.0.0.1";
        private readonly string _appDataPortKeyName = "imc-api-port";
        /// <summary>
        /// User app data key holding the list of ports of servers this program started, so a later
        /// run or Dispose can ask each of them to terminate.
        /// </summary>
        private readonly string _appDataPortsKeyName = "imc-api-ports";
        private readonly Func<string, string, ProcessStartInfo> _getProcessStartInfo = (arg, fileName) =>
        {
            // Output is not redirected and no shell is used; the window is shown only when the
            // external process output setting is on. The working directory must exist, which
            // StartImcApi ensures before starting.
            return new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arg,
                RedirectStandardOutput = false,
                RedirectStandardInput = false,
                UseShellExecute = false,
                WorkingDirectory = Path.Combine(Path.GetTempPath(), "logs", "Jaltelio DST"),
                WindowStyle = Settings.SettingsRoot<ApplicationSettings>._.IsExternalProcessOutputWindowsEnabled ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden,
                CreateNoWindow = !Settings.SettingsRoot<ApplicationSettings>._.IsExternalProcessOutputWindowsEnabled
            };
        };
        /// <summary>
        /// Prefix used in every self-check log line, so those lines can be picked out of the log.
        /// </summary>
        private static string _selfDiagnosticMessage = "IMC API self diagnostics";

        ~ImcAPIServices()
        {
            // Skips termination when Initialize never ran, so no /terminate requests or process
            // kills happen for an unused instance.
            if (_port != 0)
            {
                TryTerminateServer();
            }
        }

        // The program's exit disposes the container: the server stops then, not only when the finalizer runs.
        public void Dispose()
        {
            if (_port != 0)
            {
                TryTerminateServer();
            }

            // Stops the finalizer from repeating the termination after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        public void Initialize()
        {
            try
            {
                // The port is chosen first because the server is started with it as its --port
                // argument.
                _port = GetAvailablePort();
                _baseUrl = string.Format("{0}:{1}", _loopBackAddress, _port);

                // Stops servers from earlier runs before launching. This runs before
                // SavePortToPortList, so the new port is not yet in the list and its server is not
                // asked to terminate.
                TryTerminateServer();

                // Returns right after scheduling the launch; the process may not be listening yet
                // when Initialize finishes.
                StartImcApi();

                // Recording the port here lets the next TryTerminateServer, in a later run or in
                // Dispose, reach this server.
                SavePortToPortList(_port);

                this.LogInfo("Running " + _selfDiagnosticMessage);

                // Fire-and-forget: Initialize does not wait for the self-check, which only logs
                // its outcome.
                Task.Run(() => SelfDiagnosticAsync());
            }
            catch (Exception e)
            {
                // Any failure is logged at info level and swallowed, so callers get no signal;
                // _port may already be nonzero at this point.
                this.LogInfo(string.Format("Failed to start IMC API server: {0}", e));
            }
        }

        public int GetPortNumber()
        {
            return _port;
        }

        private int GetAvailablePort()
        {
            try
            {
                // Binding to port 0 makes the OS pick a free port. It is read back and the
                // listener is stopped at once so that the server can bind that port.
                TcpListener listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();

                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                this.LogInfo(string.Format("Assigned Port to IMC API: {0}", port));

                return port;
            }
            catch (Exception e)
            {
                this.LogError(string.Format("Failed to get available port for IMC API: {0}", e));
            }

            this.LogDebug(string.Format("Using default port: {0}", _defaultPort));
            return _defaultPort;
        }

        /// <summary>
        /// Waits 3 s, then polls /docs with attempts numbered 1 to 9 at 1 s intervals, stopping at
        /// the first success. That is at most about 12 s of delays before the server is reported up
        /// or not responding. It then logs two fields from /openapi.json.
        /// </summary>
        private async Task SelfDiagnosticAsync()
        {
            await Task.Delay(3000);

            var client = new HttpClient();

            try
            {
                client.BaseAddress = new Uri(_baseUrl);

                var statusResponse = false;

                for (var attempts = 1; (!statusResponse && attempts < 10); attempts++)
                {
                    try
                    {
                        await Task.Delay(1000);
                        statusResponse = (await client.GetAsync("/docs")).IsSuccessStatusCode;

                        if (!statusResponse)
                        {
                            // A non-success status is turned into an exception so that it shares
                            // the warning path with network errors.
                            throw new HttpException();
                        }
                    }
                    catch
                    {
                        this.LogWarning(string.Format("[{0}] Failed to reach IMC API. (Attempt number: {1})", _selfDiagnosticMessage, attempts));
                    }
                }

                var status = statusResponse ? "is up and running" : "did not respond";

                this.LogInfo($"[{_selfDiagnosticMessage}]  IMC API server {status}.");

                try
                {
                    // Runs even when /docs never answered. Only HttpRequestException is caught
                    // here, so JSON or missing-field errors leave this method and end up in the
                    // discarded task.
                    var response = await client.GetAsync("/openapi.json");
                    response.EnsureSuccessStatusCode();

                    var responseData = await response.Content.ReadAsStringAsync();

                    var openApi = JsonConvert.DeserializeObject<dynamic>(responseData);

                    // The casts to object keep string.Format statically bound; a dynamic argument
                    // would make the result dynamic, and extension methods such as LogInfo cannot
                    // be called with dynamic arguments.
                    this.LogInfo(string.Format("[{0}] IMC API name: {1}", _selfDiagnosticMessage, (object)openApi.openapi));
                    this.LogInfo(string.Format("[{0}] IMC API version: {1}", _selfDiagnosticMessage, (object)openApi.info.version));
                }
                catch (HttpRequestException e)
                {
                    this.LogError($"{_selfDiagnosticMessage} Unable to read meta data from the IMC API server. Request error: {e.Message}");
                }
            }
            finally
            {
                client?.Dispose();
            }
        }

        private void StartImcApi()
        {
            this.LogInfo("Starting IMC API");

            // The executable path is the relative path from the ImcApiPath setting, combined with
            // the Resources content directory.
            var path = System.IO.Path.Combine(_contentServices.GetContentDirectory("Resources").FullName, Settings.SettingsRoot<ApplicationSettings>._.ImcApiPath);
            var arg = string.Format("--port={0}", _port);

            var psi = _getProcessStartInfo(arg, path);

            this.LogInfo("Starting IMC API on path: " + psi.FileName);
            this.LogInfo("IMC API working directory: " + psi.WorkingDirectory);
            // The working directory under the temp folder is created first; starting a process
            // with a missing working directory fails.
            Directory.CreateDirectory(psi.WorkingDirectory);

            // Started on the thread pool with its result discarded, so a start failure never
            // reaches Initialize's catch, and no Process handle is kept.
            _ = Task.Run(() => Process.Start(psi));
        }

        /// <summary>
        /// Keeps the stored list free of duplicates; the whole list is written back only when it
        /// changes.
        /// </summary>
        private void SavePortToPortList(int port)
        {
            var portList = GetPortList();
            if (!portList.Contains(port))
            {
                portList.Add(port);
                _appDataServices.User.SetValue(_appDataPortsKeyName, portList);
            }
        }

        /// <summary>
        /// The counterpart of SavePortToPortList: the list is rewritten only when the port was
        /// present.
        /// </summary>
        private void RemovePortFromPortList(int port)
        {
            var portList = GetPortList();
            if (portList.Contains(port))
            {
                portList.Remove(port);
                _appDataServices.User.SetValue(_appDataPortsKeyName, portList);
            }
        }

        /// <summary>
        /// An absent key yields an empty list, so on a first run TryTerminateServer sends no
        /// requests.
        /// </summary>
        private List<int> GetPortList() => _appDataServices.User.GetValue(_appDataPortsKeyName, new List<int>());

        /// <summary>
        /// Sends POST /terminate with a 1 s timeout to each recorded port. Each port is removed in
        /// the finally block whether or not its server answered, so dead ports do not build up.
        /// Afterwards it also kills processes by name.
        /// </summary>
        private void TryTerminateServer()
        {
            this.LogInfo("Try termination of IMC API");

            var portList = GetPortList();

            foreach (var port in portList)
            {
                try
                {
                    this.LogDebug(string.Format("Trying to terminate IMC-API on port: {0}", port));

                    var request = WebRequest.Create(string.Format("http://127.0.0.1:{0}/terminate", port));
                    request.Method = "POST";
                    request.Timeout = 1000;
                    request.ContentLength = 0;
                    // Only a received response counts as a terminated instance. Timeouts, refused
                    // connections and error statuses all land in the catch and are logged as no
                    // running instance.
                    request.GetResponse().Close();

                    this.LogWarning(
                        @"A previous instance of IMC API seemed to be up and running.
                                    Successfully terminated this previous instance by request.");
                }
                catch
                {
                    this.LogDebug(
                        @"No previous instance of IMC API is up and running due to failed termination IMC API server request.");
                }
                finally
                {
                    RemovePortFromPortList(port);
                }
            }

            TryTerminateServerByProcessCommand();
        }

        private void TryTerminateServerByProcessCommand()
        {
            try
            {
                this.LogInfo("Try terminating IMC API by process command");

                // Kills every process named imc_api, including ones this instance did not start;
                // any failure is logged, not rethrown.
                Process.GetProcessesByName("imc_api").ForEach(p => p.Kill());
            }
            catch
            {
                this.LogError("Could not execute process kill of IMC API");
            }
        }

        /// <summary>
        /// The file's raw bytes go in a PUT body, and port is inserted into the query string as is.
        /// Like every request method, this needs Initialize to have set _baseUrl.
        /// </summary>
        public async Task UploadFirmwareToIoUnit(string filePath, string port)
        {
            var uri = $"{_baseUrl}/io_unit/firmware?port={port}";
            await PutRequestAsync(filePath, uri);
        }

        public async Task UploadFirmwareToSmartFlsAsync(string filePath, string port)
        {
            var uri = $"{_baseUrl}/smart_fls/firmware?port={port}";
            await PutRequestAsync(filePath, uri);
        }

        /// <summary>
        /// Polls the progress endpoint and deserializes the JSON body into Response.
        /// </summary>
        public async Task<IResponse> GetIoFirmwareProgressAsync()
        {
            var uri = $"{_baseUrl}/io_unit/firmware/progress";
            return await GetResponseRequestAsync(uri);
        }

        public async Task<IResponse> GetSmartFlsProgressAsync()
        {
            var uri = $"{_baseUrl}/smart_fls/firmware/progress";
            return await GetResponseRequestAsync(uri);
        }

        /// <summary>
        /// A failed request raises HttpException from WebRequestAsync; bad JSON raises a plain
        /// Exception from DeserializeObject.
        /// </summary>
        public async Task<IResponse> GetResponseRequestAsync(string url)
        {
            var responseData = await GetRequestAsync(url);
            var generalResponse = await DeserializeObject<Response>(responseData);
            return generalResponse;
        }

        /// <summary>
        /// PUT with an empty body; the server's reply text is returned unparsed.
        /// </summary>
        public async Task<string> BrickedDriveRecoveryAsync(string port)
        {
            return await PutRequestAsync($"{_baseUrl}/ics/recover?port={port}");
        }

        /// <summary>
        /// Opens the docs URL in the default browser through shell execute. Nothing is awaited, so
        /// the work is done synchronously before the task is returned.
        /// </summary>
        public async Task OpenImcApiDocsAsync()
        {
            Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = $"{_baseUrl}/docs"
            });
        }

        /// <summary>
        /// The decoded file is the header, a "\n" line break, then the server's reply text
        /// verbatim.
        /// </summary>
        public async Task ConvertBlackBoxFileAsync(string encodedFilePath, string decodedFilePath)
        {
            var header = BlackboxLog.Header;
            var response = await PostRequestAsync(encodedFilePath, _baseUrl + "/io_unit/convert_blackbox_log");
            File.WriteAllText(decodedFilePath, header + "\n" + response);
        }

        public async Task ConvertAlarmLogFileAsync(string encodedFilePath, string decodedFilePath)
        {
            var header = AlarmLog.Header;
            var response = await PostRequestAsync(encodedFilePath, _baseUrl + "/io_unit/convert_alarm_log");
            File.WriteAllText(decodedFilePath, header + "\n" + response);
        }

        public async Task ConvertSflsLogFileAsync(string encodedFilePath, string decodedFilePath)
        {
            // The smart FLS conversion uses AlarmLog.Header, the same header LogDictionary assigns
            // to SmartFlsLog.
            var header = AlarmLog.Header;
            var response = await PostRequestAsync(encodedFilePath, _baseUrl + "/smart_fls/convert_alarm_log");
            File.WriteAllText(decodedFilePath, header + "\n" + response);
        }

        public async Task ConvertMetaFileAsync(string encodedFilePath, string decodedFilePath)
        {
            // Unlike the log conversions, no header is added; the reply text is written as it is.
            var response = await PostRequestAsync(encodedFilePath, _baseUrl + "/io_unit/convert_meta_info");
            File.WriteAllText(decodedFilePath, response);
        }

        private async Task SaveLogFileAsync<T>(string serialPort, string decodedFilePath)
        {
            var log = await GetLogListAsync<T>(serialPort);
            File.WriteAllLines(decodedFilePath, log);
        }

        public async Task<string> GetSmartFlsAlarmLogAsync(string serialPort) =>
            await GetLogTextAsync<SmartFlsLog>(serialPort);

        public async Task<string> GetIoAlarmLogAsync(string serialPort) =>
            await GetLogTextAsync<AlarmLog>(serialPort);

        public async Task<string> GetIoBlackboxLogAsync(string serialPort) =>
            await GetLogTextAsync<BlackboxLog>(serialPort);

        /// <summary>
        /// The header and entry lines are joined with Environment.NewLine, so the result has no
        /// trailing line break.
        /// </summary>
        private async Task<string> GetLogTextAsync<T>(string serialPort)
        {
            var lineSeparator = Environment.NewLine;
            var log = await GetLogListAsync<T>(serialPort);
            var logText = string.Join(lineSeparator, log);
            return logText;
        }

        /// <summary>
        /// For T = AlarmLog: looks up AlarmLog.Header and the io_unit alarm_log fetcher, GETs a
        /// JSON array, and deserializes it to List&lt;AlarmLog&gt;. Each entry's ToString becomes
        /// one line after the header. A T without a dictionary entry throws KeyNotFoundException.
        /// </summary>
        private async Task<List<string>> GetLogListAsync<T>(string serialPort)
        {
            var (header, getLog) = LogDictionary[typeof(T)];
            var response = await getLog(serialPort);
            var objects = JsonConvert.DeserializeObject<List<T>>(response);
            var log = new List<string>() { header }.Concat(objects.ConvertAll(r => r.ToString())).ToList();
            return log;
        }

        /// <summary>
        /// Keyed by the entry type the caller asks for. A new dictionary is built on every access,
        /// and the delegates bind to this instance's _baseUrl.
        /// </summary>
        private Dictionary<Type, (string Header, Func<string, Task<string>> getLog)> LogDictionary => new Dictionary<Type, (string, Func<string, Task<string>>)>
        {
            { typeof(AlarmLog), (AlarmLog.Header, GetIoAlarmLogDeserializedAsync) },
            { typeof(SmartFlsLog), (AlarmLog.Header, GetSmartFlsAlarmLogDeserializedAsync) },
            { typeof(BlackboxLog), (BlackboxLog.Header, GetIoBlackboxLogDeserializedAsync) }
        };

        /// <summary>
        /// Returns the raw JSON text; GetLogListAsync does the deserializing.
        /// </summary>
        private async Task<string> GetSmartFlsAlarmLogDeserializedAsync(string serialPort)
        {
            var uri = $"{_baseUrl}/smart_fls/alarm_log?port={serialPort}";

            var responseString = await GetRequestAsync(uri);

            return responseString;
        }

        private async Task<string> GetIoAlarmLogDeserializedAsync(string serialPort)
        {
            var uri = $"{_baseUrl}/io_unit/alarm_log?port={serialPort}";

            var responseString = await GetRequestAsync(uri);

            return responseString;
        }

        private async Task<string> GetIoBlackboxLogDeserializedAsync(string serialPort)
        {
            var uri = $"{_baseUrl}/io_unit/blackbox_log?port={serialPort}";

            var responseString = await GetRequestAsync(uri);

            return responseString;
        }

        private async Task<string> PostRequestAsync(string filePath, string url)
        {
            var result = await UploadFileRequest(filePath, url, "POST");
            return result;
        }

        private async Task<string> PutRequestAsync(string filePath, string url)
        {
            var result = await UploadFileRequest(filePath, url, "PUT");
            return result;
        }

        /// <summary>
        /// Reads the whole file into memory and sends it as the body with the given method. The
        /// request stream is disposed only after the response has been read, in the finally block.
        /// </summary>
        private async Task<string> UploadFileRequest(string filePath, string url, string method)
        {
            var request = WebRequest.Create(url);
            request.Method = method;

            var bytes = File.ReadAllBytes(filePath);

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;

            var requestStream = request.GetRequestStream();

            try
            {
                requestStream.Write(bytes, 0, bytes.Length);

                var response = await WebRequestAsync(request);

                return response;
            }
            finally
            {
                requestStream?.Dispose();
            }
        }

        private async Task<string> PostRequestAsync(string url)
        {
            var request = WebRequest.Create(url);
            request.ContentType = "application/xml";
            request.Method = "POST";

            var response = await WebRequestAsync(request);

            return response;
        }

        /// <summary>
        /// Bodiless GET; the text of the reply is returned as is.
        /// </summary>
        private async Task<string> GetRequestAsync(string url)
        {
            var request = WebRequest.Create(url);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "GET";

            var response = await WebRequestAsync(request);
            return response;
        }

        /// <summary>
        /// Public and used by BrickedDriveRecoveryAsync. ContentLength 0 sends an explicit empty
        /// body, since there is no stream to write.
        /// </summary>
        public async Task<string> PutRequestAsync(string url)
        {
            var request = WebRequest.Create(url);
            request.ContentType = "application/xml";
            request.Method = "PUT";
            request.ContentLength = 0;

            var response = await WebRequestAsync(request);
            return response;
        }

        /// <summary>
        /// GetResponse blocks the calling thread; only the body read is asynchronous. GetResponse
        /// also throws on error statuses, so every failure becomes an HttpException that carries
        /// only the original message.
        /// </summary>
        private async Task<string> WebRequestAsync(WebRequest request)
        {
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var readStream = response.GetResponseStream())
                    {
                        var reader = new StreamReader(readStream);

                        return await reader.ReadToEndAsync();
                    }
                }
            }
            catch (Exception e)
            {
                throw new HttpException("Could not execute request: " + e.Message);
            }
        }

        /// <summary>
        /// Runs synchronously despite the async signature; any Json.NET failure is rethrown as a
        /// plain Exception carrying only the message.
        /// </summary>
        private async Task<T> DeserializeObject<T>(string text)
        {
            try
            {
                var responseData = JsonConvert.DeserializeObject<T>(text);
                return responseData;
            }
            catch (Exception e)
            {
                throw new Exception("Could not deserialize: " + e.Message + ")");
            }
        }
    }
}
