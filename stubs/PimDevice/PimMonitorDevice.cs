// Stand-in for a PIM device (the pump interface module reached over the "PIM monitor" link). It is not the device:
// it speaks the PIM monitor line protocol of Jaltelio.DST.Services.Connectivity.Pim.PimConnection on 127.0.0.1 and
// serves the property values and log rows it keeps. Run it alone with "PimDevice.exe [port]" (5020, the port of the pim_001 preset, by default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PimDevice
{
    public class PimMonitorDevice : IDisposable
    {
        private readonly object syncRoot = new object();
        private readonly TcpListener listener;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<string, int> pendingCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, List<string[]>> logs = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> requests = new List<string>();

        public PimMonitorDevice(int port = 0)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            Task.Run(this.AcceptLoop);
        }

        public int Port { get; }

        /// <summary>A configured PIM answers HELLO with CONFIGURED, a clean one with CLEAN.</summary>
        public bool IsConfigured { get; set; } = true;

        public string[] Requests
        {
            get { lock (this.syncRoot) { return this.requests.ToArray(); } }
        }

        public static void Main(string[] args)
        {
            using (var device = new PimMonitorDevice(args.Length > 0 ? int.Parse(args[0]) : 5020))
            {
                // Run alone, it is a PIM-001 with serial number P0010001 and software version 2.4.
                device.SetValue("PumpInfo", "name", null, "PIM-001");
                device.SetValue("PumpInfo", "serial", null, "P0010001");
                device.SetValue("PumpInfo", "version", "0", "2");
                device.SetValue("PumpInfo", "version", "1", "4");
                Console.WriteLine("PIM device stand-in listening on 127.0.0.1:" + device.Port + ". Press Enter to stop.");
                Console.ReadLine();
            }
        }

        /// <summary>Index: a number, null when the property has none, "*" for a whole range (comma-separated values).</summary>
        public void SetValue(string propertyType, string key, string index, string value)
        {
            lock (this.syncRoot)
            {
                this.values[GetAddress(propertyType, key, index ?? "-")] = value;
            }
        }

        public string GetValue(string propertyType, string key, string index)
        {
            lock (this.syncRoot)
            {
                this.values.TryGetValue(GetAddress(propertyType, key, index ?? "-"), out var value);
                return value;
            }
        }

        /// <summary>The next <paramref name="count"/> reads of the value are answered PENDING (a measurement in progress).</summary>
        public void SetPending(string propertyType, string key, string index, int count)
        {
            lock (this.syncRoot)
            {
                this.pendingCounts[GetAddress(propertyType, key, index ?? "-")] = count;
            }
        }

        public void AddLogRow(string logType, params string[] fields)
        {
            lock (this.syncRoot)
            {
                if (!this.logs.TryGetValue(logType, out var rows))
                {
                    this.logs[logType] = rows = new List<string[]>();
                }
                rows.Add(fields);
            }
        }

        public void Dispose()
        {
            this.listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await this.listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                _ = Task.Run(() => this.Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        writer.Write(this.Answer(line));
                    }
                }
                catch (IOException)
                {
                    // The connection was closed.
                }
            }
        }

        private string Answer(string request)
        {
            lock (this.syncRoot)
            {
                this.requests.Add(request);

                var parts = request.Split(new[] { ' ' }, 5);
                switch (parts[0])
                {
                    case "HELLO":
                        return this.IsConfigured ? "OK CONFIGURED\n" : "OK CLEAN\n";

                    case "READ" when parts.Length == 4:
                        return this.Read(parts[1], parts[2], parts[3]);

                    case "WRITE" when parts.Length == 5:
                        return this.Write(parts[1], parts[2], parts[3], parts[4]);

                    case "LOG" when parts.Length == 2:
                        this.logs.TryGetValue(parts[1], out var rows);
                        rows = rows ?? new List<string[]>();
                        return "OK " + rows.Count + "\n" + string.Concat(rows.Select(r => string.Join("\t", r) + "\n"));

                    default:
                        return "ERROR unknown request\n";
                }
            }
        }

        private string Read(string propertyType, string key, string index)
        {
            var address = GetAddress(propertyType, key, index);
            if (this.pendingCounts.TryGetValue(address, out var pending) && pending > 0)
            {
                this.pendingCounts[address] = pending - 1;
                return "PENDING\n";
            }

            return this.values.TryGetValue(address, out var value) ? "OK " + value + "\n" : "ERROR no such property\n";
        }

        private string Write(string propertyType, string key, string index, string value)
        {
            var address = GetAddress(propertyType, key, index);
            if (!this.values.ContainsKey(address))
            {
                return "ERROR no such property\n";
            }

            this.values[address] = value;
            return "OK\n";
        }

        private static string GetAddress(string propertyType, string key, string index)
        {
            return propertyType + " " + key + " " + index;
        }
    }
}
