/*
 * General helpers. Convert tries one rule after another: null, exact type, JSON token, enum, GUID,
 * time span, and finally an invariant-culture ChangeType. Type lookup tolerates assemblies that
 * load only in part. Equality compares numbers of different types by value. A lock-guarded random
 * generator and an action that runs on dispose complete the set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Jaltelio.DST.Utilities
{
    public static class ConversionHelper
    {
        /// <summary>
        /// Any exception from Convert yields false and the default value.
        /// </summary>
        public static bool TryConvert<T>(out T result, object value)
        {
            try
            {
                result = Convert<T>(value);
                return true;
            }
            catch
            {
                result = default;
                return false;
            }
        }

        public static T Convert<T>(object value)
        {
            return (T)Convert(value, typeof(T));
        }

        public static T ConvertWithFallback<T>(object value, T fallback)
        {
            return TryConvert<T>(out var result, value) ? result : fallback;
        }

        public static object Convert(object value, Type type)
        {
            // Nullable targets are checked by their underlying type: int? with "5" goes through
            // ChangeType to int, and the boxed 5 unboxes as int?.
            var targetType = Nullable.GetUnderlyingType(type) ?? type;

            if (value == null)
            {
                return type.GetDefaultValue();
            }

            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            // The token converts to the requested type itself, nullable included.
            if (value is Newtonsoft.Json.Linq.JToken token)
            {
                return token.ToObject(type);
            }

            if (targetType.IsEnum)
            {
                // Strings are matched to names ignoring case. Numbers are first converted to the
                // enum's underlying type, so a long 2 becomes the member with value 2.
                return value is string text
                    ? Enum.Parse(targetType, text, true)
                    : Enum.ToObject(targetType, System.Convert.ChangeType(value, Enum.GetUnderlyingType(targetType), CultureInfo.InvariantCulture));
            }

            if (targetType == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }

            if (targetType == typeof(TimeSpan))
            {
                // Strings use the invariant TimeSpan format, so "00:01:30" gives 90 seconds.
                // Numbers are milliseconds, so 1500 gives 1.5 seconds.
                return value is string span ? TimeSpan.Parse(span, CultureInfo.InvariantCulture) : TimeSpan.FromMilliseconds(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }

            // The invariant culture makes "1.5" read as 1.5 whatever the user's decimal separator.
            return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
    }

    public static class UniqueIdHelper
    {
        public static string NewString()
        {
            // Format "N" gives 32 hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }
    }

    public static class DisposeHelper
    {
        public static void DisposeMany(IEnumerable items)
        {
            if (items == null)
            {
                return;
            }

            // The items are copied first, so disposing an item that removes itself from the
            // collection does not disturb the loop; items that are not disposable are skipped.
            foreach (var item in items.Cast<object>().ToArray())
            {
                (item as IDisposable)?.Dispose();
            }
        }
    }

    public static class EnumHelper
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }

    public static class AssemblyHelper
    {
        /// <summary>
        /// The loadable types of the loaded Jaltelio assemblies.
        /// </summary>
        public static IEnumerable<Type> GetTypes()
        {
            // Dynamic assemblies are skipped, and the name prefix is matched ignoring case.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetName().Name.StartsWith("Jaltelio", StringComparison.OrdinalIgnoreCase))
                .SelectMany(GetLoadableTypes)
                .Where(IsLoadable)
                .ToArray();
        }

        // A type whose fields or bases need an assembly that is missing here (e.g. WPF under Mono) fails when it is first inspected.
        private static bool IsLoadable(Type type)
        {
            try
            {
                // The call only forces the type to load; its result is discarded.
                typeof(AssemblyHelper).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // After a partial load, Types holds null for each type that failed.
                return e.Types.Where(t => t != null);
            }
        }
    }

    public static class ComparisonHelper
    {
        /// <summary>
        /// Compares two values; numbers of different types are compared by value.
        /// </summary>
        public static bool AreEqual(object a, object b, bool ignoreCase)
        {
            if (a == null || b == null)
            {
                // Null equals only null.
                return a == null && b == null;
            }

            if (a is string sa && b is string sb)
            {
                return string.Equals(sa, sb, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }

            if (a.GetType() != b.GetType() && IsNumber(a) && IsNumber(b))
            {
                // Different numeric types compare as doubles, so int 1 equals double 1.0; values
                // of the same type use Equals below.
                return System.Convert.ToDouble(a, CultureInfo.InvariantCulture) == System.Convert.ToDouble(b, CultureInfo.InvariantCulture);
            }

            // Mixed non-numeric types fall to Equals, so int 1 and string "1" differ.
            return a.Equals(b);
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }
    }

    public class RandomGenerator
    {
        private readonly Random random = new Random();

        public int Next(int minValue, int maxValue)
        {
            // Random is not thread-safe, hence the lock; maxValue is exclusive.
            lock (this.random)
            {
                return this.random.Next(minValue, maxValue);
            }
        }

        public double NextDouble()
        {
            lock (this.random)
            {
                return this.random.NextDouble();
            }
        }
    }

    /// <summary>
    /// Runs an action when disposed (the end of a using block).
    /// </summary>
    public class ScopedAction : IDisposable
    {
        private Action onDispose;

        public ScopedAction(Action onDispose)
        {
            this.onDispose = onDispose;
        }

        public void Dispose()
        {
            var action = this.onDispose;
            // Cleared before invoking, so the action runs at most once even if Dispose is called
            // again.
            this.onDispose = null;
            action?.Invoke();
        }
    }
}
