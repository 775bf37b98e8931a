/*
 * TCP connection settings, filled by ConnectionServices from the contract's port and address.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using Jaltelio.DST.Framework;

    public class TCPConnectionMethod : ConnectionMethod
    {
        public override ConnectionMethodType Type => ConnectionMethodType.TCP;

        public int Port { get; set; }

        public string IPAddress { get; set; }
    }
}
