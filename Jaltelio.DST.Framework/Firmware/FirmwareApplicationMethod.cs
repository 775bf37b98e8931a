/*
 * Pairs a way of applying firmware with a parameter object, and lists the methods by which
 * firmware can be applied. Json.NET writes the enum as member names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Framework.Firmware
{
    public interface IFirmwareApplicationMethodDescriptor
    {
        FirmwareApplicationMethod Method { get; }
        /// <summary>
        /// The parameters are typed as object, so a consumer must know which concrete type goes
        /// with Method before casting.
        /// </summary>
        object Parameters { get; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirmwareApplicationMethod
    {
        OptibusIo,
        OptibusPS,
        OptibusPLC,
        CCI,
        Usb,
        Pcm001,
        Pareo_CCI,
        Factory_Reset,
        Smart_FLS,
        Pim_monitor
    }
}
