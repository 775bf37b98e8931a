namespace Jaltelio.DST.Services.Connectivity
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using Jaltelio.DST.IO.Ports;
    using Jaltelio.DST.Ioc;
    using FwParity = Jaltelio.DST.Framework.SerialParity;
    using FwStopBits = Jaltelio.DST.Framework.SerialStopBits;
    using FwBaudRate = Jaltelio.DST.Framework.SerialBaudRate;

    /// <summary>
    /// Singleton, so one cached PortInfo per port name is shared by all connections.
    /// </summary>
    [Export(LifeStyle = ComponentLifeStyle.Singleton)]
    public class SerialPortManager
    {
        /// <summary>
        /// Maps a port name to its cached PortInfo. A null value means the port is present but no
        /// SerialPort is cached, so the next GetPort builds one with the requested parameters.
        /// </summary>
        private Dictionary<string, PortInfo> availablePorts;

        public SerialPortManager()
        {
            this.availablePorts = new Dictionary<string, PortInfo>();
        }

        [Initialize]
        public void Initialize()
        {
            // Initialize our collection with all known comm ports, adding them to our dictionary
            var portNames = SerialPortHelper.GetPortNames();
            foreach (var name in portNames)
            {
                // TryAdd keeps the existing entry if a name is reported twice.
                this.availablePorts.TryAdd(name, null);
            }
        }

        /// <summary>
        /// Uses our port helper code to query the registry for our available serial port/COM
        /// port. Should be called before interacting with ports.
        /// </summary>
        public void ScanForPorts()
        {
            // Brings the dictionary in line with the ports present now: new names get a null
            // entry, and vanished names are dropped along with their cached PortInfo.
            var portNames = SerialPortHelper.GetPortNames();
            List<string> toRemove; // used to remove expired ports

            // Add new ports detected
            foreach (var name in portNames)
            {
                this.availablePorts.TryAdd(name, null);
            }

            // Removals are collected first, because removing from a Dictionary while enumerating
            // its keys throws.
            toRemove = new List<string>();
            foreach (var key in this.availablePorts.Keys)
            {
                // If we didn't detect the port, mark it  to be removed
                if (!portNames.Contains(key))
                {
                    toRemove.Add(key);
                }
            }

            // Remove expired ports
            foreach (string port in toRemove)
            {
                this.availablePorts.Remove(port);
            }
        }

        /// <summary>
        /// Gets a SerialPort object based on the SerialParms params.
        /// </summary>
        /// <param name="method">Parameters to use for the serial port being requested.</param>
        /// <returns>.Net SerialPort object with the parameters described.</returns>
        public SerialPort GetPort(SerialConnectionMethod method)
        {
            PortInfo found = null;
            // Rescan first so a port that vanished since the last call is rejected below.
            this.ScanForPorts();
            if (!this.availablePorts.ContainsKey(method.Path))
            {
                throw new ConnectivityException("There is no serial port named \"" + method.Path + "\"");
            }

            found = this.availablePorts[method.Path];

            // if there is no port info for the port, or a closed one made with other parameters, add a new PortInfo and put it into place
            if (found == null || (!found.Port.IsOpen && !found.HasParameters(method)))
            {
                // A new SerialPort is built when none is cached, or when the cached one is closed
                // and differs in baud, parity or stop bits. An open port is returned as is, even
                // with different parameters.
                found = new PortInfo(method);
                this.availablePorts[method.Path] = found;
                // On disposal the handler resets the slot to null, so the next GetPort builds a
                // fresh port.
                found.Port.Disposed += this.PortDisposedHandler;
            }

            return found.Port;
        }

        public IEnumerable<string> GetPortNames()
        {
            return SerialPortHelper.GetPortNames();
        }

        /// <summary>
        /// Called when a serial port is disposed - attempts to set the appropriate port to "null"
        /// so that it can be reused. Added so connections can be reset to call Send several times per connect/disconnect.
        /// If we don't do this, monitoring gets really flaky.
        /// </summary>
        /// <param name="sender">Port that's being disposed. (serial port).</param>
        /// <param name="args">Not used.</param>
        public void PortDisposedHandler(object sender, EventArgs args)
        {
            var port = (SerialPort)sender;

            // Refresh, so we know if it has been deleted or not
            this.ScanForPorts();

            // Compares references, so disposing an older port that was already replaced does not
            // clear the newer one.
            if (this.availablePorts.ContainsKey(port.PortName) && this.availablePorts[port.PortName]?.Port == port)
            {
                // The current disposed port still exists and is the one stored for its name, mark it as available (null = available)
                this.availablePorts[port.PortName] = null;
            }
        }

        /// <summary>
        /// Pairs a SerialPort with the connection settings it was built from.
        /// </summary>
        private class PortInfo
        {
            public PortInfo(SerialConnectionMethod parms)
            {
                this.ConnectionParameters = parms;

                // Create actual port to be able to use it
                var parity = this.ToParity(parms.Parity);
                var baud = this.ToBaudRate(parms.BaudRate);
                var stopBits = this.ToStopBits(parms.StopBits);
                // Data bits are always 8; only path, baud, parity and stop bits come from the
                // method.
                this.Port = new SerialPort(parms.Path, baud, parity, 8, stopBits);
            }

            public SerialPort Port { get; }

            public SerialConnectionMethod ConnectionParameters { get; }

            /// <summary>
            /// Path is not compared, because entries are already looked up by path.
            /// </summary>
            public bool HasParameters(SerialConnectionMethod parms)
            {
                return parms.BaudRate == this.ConnectionParameters.BaudRate && parms.Parity == this.ConnectionParameters.Parity
                    && parms.StopBits == this.ConnectionParameters.StopBits;
            }

            private Parity ToParity(FwParity parity)
            {
                // Unknown parity values fall back to none.
                var serialParity = Parity.None;

                switch (parity)
                {
                    case FwParity.ParityEven:
                        serialParity = Parity.Even;
                        break;
                    case FwParity.ParityOdd:
                        serialParity = Parity.Odd;
                        break;
                    case FwParity.ParityNone:
                    default:
                        serialParity = Parity.None;
                        break;
                }

                return serialParity;
            }

            private int ToBaudRate(FwBaudRate baud)
            {
                // Unknown baud values fall back to 9600.
                var serialBaudRate = 9600;

                switch (baud)
                {
                    case FwBaudRate.Baud9600:
                        serialBaudRate = 9600;
                        break;
                    case FwBaudRate.Baud19200:
                        serialBaudRate = 19200;
                        break;
                    case FwBaudRate.Baud28800:
                        serialBaudRate = 28800;
                        break;
                    case FwBaudRate.Baud38400:
                        serialBaudRate = 38400;
                        break;
                    case FwBaudRate.Baud57600:
                        serialBaudRate = 57600;
                        break;
                    case FwBaudRate.Baud115200:
                        serialBaudRate = 115200;
                        break;
                    default:
                        serialBaudRate = 9600;
                        break;
                }

                return serialBaudRate;
            }

            private StopBits ToStopBits(FwStopBits stopBits)
            {
                // Anything other than two stop bits, unknown values included, maps to one.
                var stop = StopBits.One;

                switch (stopBits)
                {
                    case FwStopBits.StopBits1:
                        stop = StopBits.One;
                        break;
                    case FwStopBits.StopBits2:
                        stop = StopBits.Two;
                        break;
                    default:
                        stop = StopBits.One;
                        break;
                }

                return stop;
            }
        }
    }
}
