// Stand-in for the imc_api helper program: the local HTTP service that the IMC API client of the program
// (ImcAPIServices) starts with --port=N and that reaches IO units, Smart FLS units and ICS drives over a serial port.
// No unit is attached here: each serial port has a stand-in unit that takes firmware (its progress follows the
// bytes as they would be written) and keeps no alarm or blackbox records. A drive recovery writes the drive's recovery
// image over the port (it takes the time the bytes would) and answers an empty body when done.
// The log conversions decode alarm logs in the JSON form its alarm_log answers with, and meta info as a JSON object.
// It listens on 127.0.0.1 only and stops on POST /terminate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImcApi
{
    public static class Program
    {
        private const int BytesPerSecond = 256 * 1024;
        private const int RecoveryImageBytes = 128 * 1024;
        private const string LogFormat = "{0,-20}{1,-15}{2,-15}{3,-15}";

        private static readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();

        private class Upload
        {
            public string Port;
            public long Total;
            public Stopwatch Elapsed;
        }

        public static int Main(string[] args)
        {
            var portArgument = args.FirstOrDefault(a => a.StartsWith("--port="));
            var port = portArgument != null ? int.Parse(portArgument.Substring("--port=".Length)) : 8001;

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();

            var isRunning = true;
            while (isRunning)
            {
                var context = listener.GetContext();
                try
                {
                    isRunning = Handle(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, JsonConvert.SerializeObject(new { detail = e.Message }), "application/json");
                }
            }

            listener.Stop();
            return 0;
        }

        // Answers one request; false when the program is to stop.
        private static bool Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
            var port = request.QueryString["port"];

            switch (route)
            {
                case "GET /docs":
                    Reply(context, 200, "<html><body><h1>imc_api stand-in</h1><ul>" + string.Concat(Routes.Select(r => $"<li>{r}</li>")) + "</ul></body></html>", "text/html");
                    return true;

                case "GET /openapi.json":
                    var paths = new JObject();
                    foreach (var r in Routes)
                    {
                        var parts = r.Split(' ');
                        var path = (JObject)(paths[parts[1]] ?? (paths[parts[1]] = new JObject()));
                        path[parts[0].ToLowerInvariant()] = new JObject();
                    }

                    Reply(context, 200, new JObject { ["openapi"] = "3.0.2", ["info"] = new JObject { ["title"] = "imc_api stand-in", ["version"] = "0.0.0" }, ["paths"] = paths }.ToString(), "application/json");
                    return true;

                case "POST /terminate":
                    Reply(context, 200, "\"terminating\"", "application/json");
                    return false;

                case "PUT /io_unit/firmware":
                case "PUT /smart_fls/firmware":
                    RequirePort(port);
                    var length = ReadBody(request).Length;
                    uploads[Unit(route)] = new Upload { Port = port, Total = length, Elapsed = Stopwatch.StartNew() };
                    Reply(context, 200, JsonConvert.SerializeObject($"Writing {length} bytes of firmware to the unit on {port}."), "application/json");
                    return true;

                case "GET /io_unit/firmware/progress":
                case "GET /smart_fls/firmware/progress":
                    Reply(context, 200, JsonConvert.SerializeObject(GetProgress(Unit(route))), "application/json");
                    return true;

                case "GET /io_unit/alarm_log":
                case "GET /smart_fls/alarm_log":
                case "GET /io_unit/blackbox_log":
                    RequirePort(port);
                    Reply(context, 200, "[]", "application/json");
                    return true;

                case "POST /io_unit/convert_alarm_log":
                case "POST /smart_fls/convert_alarm_log":
                    var records = JArray.Parse(ReadText(request));
                    var lines = records.Select(a => string.Format(LogFormat, (string)a["time"], (string)a["id"], (string)a["prio"], (string)a["name"]));
                    Reply(context, 200, string.Join("\n", lines), "text/plain");
                    return true;

                case "POST /io_unit/convert_meta_info":
                    var meta = JObject.Parse(ReadText(request));
                    Reply(context, 200, string.Join("\n", meta.Properties().Select(p => $"{p.Name}: {p.Value}")), "text/plain");
                    return true;

                case "PUT /ics/recover":
                    RequirePort(port);
                    System.Threading.Thread.Sleep(RecoveryImageBytes * 1000 / BytesPerSecond);
                    Reply(context, 200, string.Empty, "text/plain");
                    return true;

                default:
                    Reply(context, 404, JsonConvert.SerializeObject(new { detail = "Not Found" }), "application/json");
                    return true;
            }
        }

        private static readonly string[] Routes =
        {
            "GET /docs", "GET /openapi.json", "POST /terminate",
            "PUT /io_unit/firmware", "GET /io_unit/firmware/progress", "PUT /smart_fls/firmware", "GET /smart_fls/firmware/progress",
            "GET /io_unit/alarm_log", "GET /smart_fls/alarm_log", "GET /io_unit/blackbox_log",
            "POST /io_unit/convert_alarm_log", "POST /smart_fls/convert_alarm_log", "POST /io_unit/convert_meta_info",
            "PUT /ics/recover"
        };

        private static string Unit(string route) => route.Split(' ')[1].Split('/')[1];

        private static object GetProgress(string unit)
        {
            if (!uploads.TryGetValue(unit, out var upload))
            {
                return new { finished = false, current = 0, total = 0, error = "No firmware upload was started." };
            }

            var current = Math.Min(upload.Total, (long)(upload.Elapsed.Elapsed.TotalSeconds * BytesPerSecond));
            return new { finished = current == upload.Total, current, total = upload.Total, error = (string)null };
        }

        private static void RequirePort(string port)
        {
            if (string.IsNullOrEmpty(port))
            {
                throw new ArgumentException("The query parameter \"port\" is required.");
            }
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static string ReadText(HttpListenerRequest request) => Encoding.UTF8.GetString(ReadBody(request));

        private static void Reply(HttpListenerContext context, int status, string body, string contentType)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
