/*
 * Single-element shortcuts over IConnection. A write reports false when the result has no entry
 * for that name. A read returns null when the element is absent, for instance when a disconnected
 * Connection returns an empty array.
 */
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Services.Connectivity;

public static class IConnectionExtensions
{
    public static async Task<bool> WriteAsync(this IConnection self, DeviceElementValue value)
    {
        return (await self.WriteAsync(new[] { value })).GetValueOrDefault(value.Name);
    }

    public static Task<bool> WriteAsync(this IConnection self, string name, object value)
    {
        return self.WriteAsync(new DeviceElementValue(name, value));
    }

    public static async Task<DeviceElementValue> ReadAsync(this IConnection self, string deviceElementName)
    {
        return (await self.ReadAsync(new[] { deviceElementName })).FirstOrDefault(v => v.Name == deviceElementName);
    }
}
