/*
 * Holds the TCP port and IP address of a connection preset, copied from its contract; either may
 * be null.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Services.Connectivity
{
	public class TcpConnectionPresetContent
	{
		internal TcpConnectionPresetContent(TcpConnectionPresetContentContract contract)
		{
			Port = contract.Port;
			IPAddress = contract.IPAddress;
		}

		public int? Port { get; set; }
		public string IPAddress { get; set; }
	}
}
