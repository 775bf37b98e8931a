// Stand-in for the in-house Modbus library (namespace Modbus.Serial): a System.IO.Ports.SerialPort as a Modbus stream.
// Disposing the adapter disposes (and so closes) the port.
using System;
using System.IO.Ports;
using Modbus.IO;

namespace Modbus.Serial
{
    public class SerialPortAdapter : IStreamResource
    {
        private readonly SerialPort port;

        public SerialPortAdapter(SerialPort port)
        {
            this.port = port ?? throw new ArgumentNullException(nameof(port));
        }

        public int ReadTimeout
        {
            get => this.port.ReadTimeout;
            set => this.port.ReadTimeout = value;
        }

        public int WriteTimeout
        {
            get => this.port.WriteTimeout;
            set => this.port.WriteTimeout = value;
        }

        public void DiscardInBuffer()
        {
            this.port.DiscardInBuffer();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return this.port.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            this.port.Write(buffer, offset, count);
        }

        public void Dispose()
        {
            this.port.Dispose();
        }
    }
}
