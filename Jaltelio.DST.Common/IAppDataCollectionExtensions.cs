/*
 * Reads a named value from an IAppDataCollection and falls back to a default when TryGetValue
 * finds none; the Func overload builds its default only on a miss.
 */
using System;
using System.ComponentModel;
using Jaltelio.DST.AppData;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class IAppDataCollectionExtensions
{
    public static TValue GetValue<TValue>(this IAppDataCollection self, string name, TValue defaultValue)
    {
        return self.TryGetValue<TValue>(out var value, name) ? value : defaultValue;
    }

    public static TValue GetValue<TValue>(this IAppDataCollection self, string name, Func<TValue> getDefaultValue)
    {
        return self.TryGetValue<TValue>(out var value, name) ? value : getDefaultValue();
    }
}
