/*
 * Lists the communication protocols a device can use; Json.NET writes each member as its name, so
 * renaming a member changes the serialized JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Framework.Domain.Connectivity
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProtocolType
    {
        Modbus,
        DeviceNet,
        HTTP,
        PimMonitor
    }
}
