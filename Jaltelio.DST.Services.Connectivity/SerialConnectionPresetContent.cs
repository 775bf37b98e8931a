/*
 * Holds the serial settings of a connection preset, copied from its contract; baud rate, parity
 * and stop bits are nullable and stay null when the contract's are.
 */
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Services.Connectivity
{
	public class SerialConnectionPresetContent
	{
		internal SerialConnectionPresetContent(SerialConnectionPresetContentContract contract)
		{
			Path = contract.Path;
			BaudRate = contract.BaudRate;
			Parity = contract.Parity;
			StopBits = contract.StopBits;
		}

		public string Path { get; set; }
		public SerialBaudRate? BaudRate { get; set; }
		public SerialParity? Parity { get; set; }
		public SerialStopBits? StopBits { get; set; }
	}
}
