/*
 * Serial connection settings: the port path plus framework baud rate, parity and stop-bit values,
 * which SerialPortManager maps to .NET serial port settings.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Jaltelio.DST.Framework;

    public class SerialConnectionMethod : ConnectionMethod
    {
        public override ConnectionMethodType Type => ConnectionMethodType.Serial;

        public string Path { get; set; }

        public SerialBaudRate BaudRate { get; set; }

        public SerialParity Parity { get; set; }

        public SerialStopBits StopBits { get; set; }
    }
}
