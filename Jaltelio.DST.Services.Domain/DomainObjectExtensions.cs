using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Json;

/// <summary>
/// Extensions used by the domain services: JSON copies and texts of contracts, hexadecimal texts.
/// </summary>
public static class DomainObjectExtensions
{
    /// <summary>
    /// Deep copy through a JSON round trip, so only serialized members survive.
    /// </summary>
    public static T Clone<T>(this T value)
    {
        return JsonConvert.DeserializeObject<T>(JsonHelper.ToJson(value), JsonHelper.SerializerSettings);
    }

    public static string ToJson(this object value, bool indented = false)
    {
        return JsonHelper.ToJson(value, indented);
    }

    /// <summary>
    /// A contract is empty when none of its properties has a value.
    /// </summary>
    public static bool IsEmpty(this object value)
    {
        // Only JSON null counts as no value. A default such as 0 or false counts as a value.
        return !JObject.FromObject(value).Properties().Any(p => p.Value.Type != JTokenType.Null);
    }

    public static string ToHexString(this int value, int digitCount)
    {
        // For example, 255 with digitCount 4 gives "00FF".
        return value.ToString("X" + digitCount);
    }
}
