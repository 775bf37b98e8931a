/*
 * Preset TCP settings, in which Port is nullable and may be absent.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    public class TcpConnectionPresetContentContract
    {
        public int? Port { get; set; }

        public string IPAddress { get; set; }
    }
}
