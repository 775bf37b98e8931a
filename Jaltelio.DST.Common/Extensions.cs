/*
 * General-purpose extension methods, declared outside any namespace so they need no using
 * directive, and hidden from editor completion by EditorBrowsable(Never). They cover null-tolerant
 * sequence helpers, in-place list sorting, dictionary get-or-add, event raising, and shortcuts for
 * strings, types, reflection, files and numbers. Most are thin wrappers over the framework. The
 * ones with their own logic are SortBy, Distinct, ReadAllTextUsingCorrectEncoding, DecimalCount
 * and the RaiseAsync pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Jaltelio.DST;
using Jaltelio.DST.Json;
using Jaltelio.DST.Utilities;
using Newtonsoft.Json.Linq;

[EditorBrowsable(EditorBrowsableState.Never)]
public static class IEnumerableExtensions
{
    public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

    /// <summary>
    /// Arrays get their own overload so the result stays an array.
    /// </summary>
    public static T[] OrEmpty<T>(this T[] items) => items ?? new T[0];

    /// <summary>
    /// A null sequence throws here, unlike OrEmpty.
    /// </summary>
    public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class => items.Where(i => i != null);

    /// <summary>
    /// Flattens exactly one level, using LINQ SelectMany with an identity selector.
    /// </summary>
    public static IEnumerable<T> SelectMany<T>(this IEnumerable<IEnumerable<T>> items) => items.SelectMany(i => i);

    public static IEnumerable<T> NullIfEmpty<T>(this IEnumerable<T> items)
    {
        // Materialises the sequence once, so a lazy source is enumerated only here; null and empty
        // both give null, otherwise the array is returned.
        var array = items?.ToArray();
        return array == null || array.Length == 0 ? null : array;
    }

    public static string ToCsv(this IEnumerable items, string separator = ",")
    {
        // string.Join turns null items into empty strings, e.g. 1, null, 3 gives "1,,3".
        return string.Join(separator, items.OrEmpty().Cast<object>());
    }

    public static string ToCsv(this IEnumerable items, bool withSpace)
    {
        return items.ToCsv(withSpace ? ", " : ",");
    }

    /// <summary>
    /// Non-generic counterpart of OrEmpty, so ToCsv of a null sequence gives an empty string.
    /// </summary>
    private static IEnumerable OrEmpty(this IEnumerable items) => items ?? new object[0];

    // "a", "a and b", "a, b and c"
    public static string ToNaturalLanguageString(this IEnumerable<string> items)
    {
        var array = items.OrEmpty().ToArray();
        // Zero items give an empty string; one item gives itself, or an empty string if that item
        // is null.
        if (array.Length <= 1)
            return array.FirstOrDefault() ?? string.Empty;

        return string.Join(", ", array.Take(array.Length - 1)) + " and " + array.Last();
    }

    public static Queue<T> ToQueue<T>(this IEnumerable<T> items) => new Queue<T>(items);

    /// <summary>
    /// The Stack constructor pushes in enumeration order, so the last item ends up on top.
    /// </summary>
    public static Stack<T> ToStack<T>(this IEnumerable<T> items) => new Stack<T>(items);

    public static HashSet<T> ToSet<T>(this IEnumerable<T> items) => new HashSet<T>(items);

    public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
    {
        return pairs.ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Keeps the first item of each key, in source order; the method is lazy, so keySelector runs
    /// during enumeration, and each enumeration starts with a fresh key set.
    /// </summary>
    public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
    {
        var keys = new HashSet<TKey>();
        foreach (var item in items)
        {
            if (keys.Add(keySelector(item)))
                yield return item;
        }
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
            action(item);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
    {
        var index = 0;
        foreach (var item in items)
            action(item, index++);
    }

    /// <summary>
    /// Select starts every task before WhenAll waits on them, and the results keep the input order.
    /// </summary>
    public static Task<TResult[]> InParallel<T, TResult>(this IEnumerable<T> items, Func<T, Task<TResult>> selector)
    {
        return Task.WhenAll(items.Select(selector));
    }

    public static Task<TResult[]> InParallel<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector)
    {
        // Unlike the overload above, each synchronous selector runs on the thread pool through
        // Task.Run, so CPU-bound calls overlap.
        return Task.WhenAll(items.Select(i => Task.Run(() => selector(i))));
    }

    public static Task InParallel<T>(this IEnumerable<T> items, Func<T, Task> action)
    {
        return Task.WhenAll(items.Select(action));
    }

    public static Task WhenAll(this IEnumerable<Task> tasks) => Task.WhenAll(tasks);

    public static Task<T[]> WhenAll<T>(this IEnumerable<Task<T>> tasks) => Task.WhenAll(tasks);

    public static T GetAtOrDefault<T>(this IList<T> items, int index)
    {
        // A null list or an out-of-range index gives default instead of throwing.
        return items != null && index >= 0 && index < items.Count ? items[index] : default;
    }

    public static void DisposeMany(this IEnumerable items) => DisposeHelper.DisposeMany(items);

    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        // A null items sequence adds nothing.
        foreach (var item in items.OrEmpty())
            collection.Add(item);
    }

    /// <summary>
    /// Removes only the first match; returns false when no item matches.
    /// </summary>
    public static bool RemoveFirstWhere<T>(this IList<T> items, Func<T, bool> predicate)
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (predicate(items[i]))
            {
                items.RemoveAt(i);
                return true;
            }
        }

        return false;
    }

    public static void RemoveLast<T>(this IList<T> items)
    {
        if (items.Count > 0)
            items.RemoveAt(items.Count - 1);
    }

    public static void Sort<T, TKey>(this List<T> items, Func<T, TKey> keySelector)
    {
        // List.Sort is not stable, so items with equal keys may change their relative order.
        var comparer = Comparer<TKey>.Default;
        items.Sort((a, b) => comparer.Compare(keySelector(a), keySelector(b)));
    }

    // Sorts in place (an ObservableCollection by moves, so that bound views follow).
    public static void SortBy<T, TKey>(this IList<T> items, Func<T, TKey> keySelector, bool descending = false)
    {
        // The target order is computed up front; OrderBy is stable, so items with equal keys keep
        // their relative order.
        var sorted = descending ? items.OrderByDescending(keySelector).ToArray() : items.OrderBy(keySelector).ToArray();
        for (var i = 0; i < sorted.Length; i++)
        {
            // Searches only from i onward, since positions before i are already final. E.g. for
            // items c, a, b at i = 0, sorted[0] is a, which Skip(0) finds at index 1, so current =
            // 1 and a moves to 0.
            var current = i + items.Skip(i).ToList().IndexOf(sorted[i]);
            if (current == i)
                continue;

            if (items is ObservableCollection<T> observable)
            {
                // Move raises a single Move notification instead of a remove followed by an add.
                observable.Move(current, i);
            }
            else
            {
                items.RemoveAt(current);
                items.Insert(i, sorted[i]);
            }
        }
    }
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class IDictionaryExtensions
{
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
    {
        // A null key returns default instead of reaching TryGetValue.
        return key != null && dictionary.TryGetValue(key, out var value) ? value : default;
    }

    // Get or add.
    public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
    {
        // The factory runs only on a miss; later calls with the same key return the stored value.
        if (!dictionary.TryGetValue(key, out var value))
        {
            value = create();
            dictionary.Add(key, value);
        }

        return value;
    }

    public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> create)
    {
        return dictionary.GetValue(key, () => create(key));
    }

    public static TValue GetValueOrNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        return dictionary.GetValue(key, () => new TValue());
    }

    public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
            return false;

        dictionary.Add(key, value);
        return true;
    }

    public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        dictionary[key] = value;
    }

    // Takes the value out of the dictionary.
    public static bool TryConsumeValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
    {
        // Remove runs only when the key was found, so on a miss the dictionary is unchanged and
        // value is default.
        return dictionary.TryGetValue(key, out value) && dictionary.Remove(key);
    }
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class EventHandlerExtensions
{
    public static void Raise(this EventHandler handler, object sender)
    {
        handler?.Invoke(sender, EventArgs.Empty);
    }

    public static void Raise(this EventHandler handler, object sender, EventArgs args)
    {
        handler?.Invoke(sender, args);
    }

    public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
    {
        handler?.Invoke(sender, args);
    }

    public static async Task RaiseAsync(this AsyncEventHandler handler, object sender)
    {
        if (handler == null)
            return;

        // Handlers run one after another: each is awaited before the next one starts, and the
        // first exception stops the rest.
        foreach (AsyncEventHandler h in handler.GetInvocationList())
            await h(sender);
    }

    public static async Task RaiseAsync<TEventArgs>(this AsyncEventHandler<TEventArgs> handler, object sender, TEventArgs args) where TEventArgs : EventArgs
    {
        if (handler == null)
            return;

        foreach (AsyncEventHandler<TEventArgs> h in handler.GetInvocationList())
            await h(sender, args);
    }
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class StringExtensions
{
    /// <summary>
    /// Throws on null; IsNullOrEmpty accepts null.
    /// </summary>
    public static bool IsEmpty(this string text) => text.Length == 0;

    public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

    /// <summary>
    /// Removes every occurrence, e.g. "a-b-c" without "-" gives "abc".
    /// </summary>
    public static string Remove(this string text, string value) => text.Replace(value, string.Empty);

    public static DirectoryInfo Get(this string path) => new DirectoryInfo(path);
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class ObjectExtensions
{
    /// <summary>
    /// The static object.Equals accepts null on either side.
    /// </summary>
    public static bool SafeEquals(this object self, object other) => Equals(self, other);

    // Runs the action when the object is a T.
    public static void As<T>(this object self, Action<T> action) where T : class
    {
        if (self is T t)
            action(t);
    }

    public static object Convert(this object value, Type type) => ConversionHelper.Convert(value, type);

    public static T Convert<T>(this object value) => ConversionHelper.Convert<T>(value);

    /// <summary>
    /// A JToken is returned as it is instead of being serialised again; null becomes a JSON null
    /// token.
    /// </summary>
    public static JToken ToJToken(this object value) => value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);

    public static JObject ToJObject(this object value) => JsonHelper.ToJObject(value);

    public static object Deserialize(this JObject jObject, Type type) => JsonHelper.Deserialize(jObject, type);
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class TypeExtensions
{
    public static T CreateInstance<T>(this Type type, params object[] args)
    {
        // The binding flags let non-public constructors be used as well.
        return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
    }

    /// <summary>
    /// True for T itself, for its subclasses and for implementations of T.
    /// </summary>
    public static bool Is<T>(this Type type) => typeof(T).IsAssignableFrom(type);

    /// <summary>
    /// Value types get their zero value, e.g. 0 for int; reference types get null.
    /// </summary>
    public static object GetDefaultValue(this Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class MemberInfoExtensions
{
    /// <summary>
    /// inherit: true also finds attributes declared on inherited members.
    /// </summary>
    public static T GetAttribute<T>(this MemberInfo member) where T : Attribute => member.GetCustomAttribute<T>(true);

    public static bool TryGetAttribute<T>(this MemberInfo member, out T attribute) where T : Attribute
    {
        attribute = member.GetAttribute<T>();
        return attribute != null;
    }

    public static bool HasAttribute<T>(this MemberInfo member) where T : Attribute => member.IsDefined(typeof(T), true);
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class TaskExtensions
{
    /// <summary>
    /// Short name for ConfigureAwait(false), so the continuation does not return to the captured
    /// context.
    /// </summary>
    public static ConfiguredTaskAwaitable Leave(this Task task) => task.ConfigureAwait(false);

    public static ConfiguredTaskAwaitable<T> Leave<T>(this Task<T> task) => task.ConfigureAwait(false);
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class FileSystemInfoExtensions
{
    public static DirectoryInfo GetDirectory(this DirectoryInfo directory, string name) => new DirectoryInfo(Path.Combine(directory.FullName, name));

    public static FileInfo GetFile(this DirectoryInfo directory, string name) => new FileInfo(Path.Combine(directory.FullName, name));

    public static DirectoryInfo[] GetDirectoriesOrEmpty(this DirectoryInfo directory)
    {
        // A null or missing directory gives an empty array instead of an exception.
        return directory != null && directory.Exists ? directory.GetDirectories() : new DirectoryInfo[0];
    }

    public static DirectoryInfo Ensure(this DirectoryInfo directory)
    {
        directory.Create();
        // Refresh updates the cached Exists, which would otherwise still report the state from
        // before Create.
        directory.Refresh();
        return directory;
    }

    public static DirectoryInfo Rename(this DirectoryInfo directory, string newName)
    {
        // The new name is resolved inside the same parent directory.
        var target = Path.Combine(directory.Parent.FullName, newName);
        directory.MoveTo(target);
        return new DirectoryInfo(target);
    }

    // Honours a byte order mark; without one, UTF-8 unless the bytes are not valid UTF-8 (then the system code page).
    public static string ReadAllTextUsingCorrectEncoding(this FileInfo file)
    {
        var bytes = File.ReadAllBytes(file.FullName);
        // Strict UTF-8, so invalid bytes raise DecoderFallbackException instead of becoming
        // replacement characters; the final true lets a byte order mark choose the encoding
        // instead.
        using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
        {
            try
            {
                return reader.ReadToEnd();
            }
            catch (DecoderFallbackException)
            {
                // Decodes the bytes already read with the system code page, without reading the
                // file again.
                return Encoding.Default.GetString(bytes);
            }
        }
    }

    public static void Write(this FileInfo file, string text)
    {
        // Creates any missing parent folders first; an existing file is overwritten.
        file.Directory?.Create();
        File.WriteAllText(file.FullName, text);
    }
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class NumberExtensions
{
    public static bool IsAlmostZero(this double value, double epsilon = 1e-9) => Math.Abs(value) < epsilon;

    // Number of decimals needed to write the value (at most 15).
    public static int DecimalCount(this double value)
    {
        // Rounding to 15 decimals removes binary noise, e.g. 0.1 + 0.2 prints as "0.3" and counts
        // 1; the format drops trailing zeros and the invariant culture keeps '.' as separator.
        var text = Math.Round(value, 15).ToString("0.###############", CultureInfo.InvariantCulture);
        var index = text.IndexOf('.');
        return index < 0 ? 0 : text.Length - index - 1;
    }

    /// <summary>
    /// Keeps the sign, e.g. -2.75 gives -0.75.
    /// </summary>
    public static double DecimalPart(this double value) => value - Math.Truncate(value);

    public static int FloorToInt(this double value) => (int)Math.Floor(value);

    /// <summary>
    /// Math.Round defaults to banker's rounding: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public static int RoundToInt(this double value) => (int)Math.Round(value);

    /// <summary>
    /// Correct for negatives as well, since -4 % 2 is 0.
    /// </summary>
    public static bool IsEven(this int value) => value % 2 == 0;

    public static double Abs(this double value) => Math.Abs(value);

    /// <summary>
    /// Fixed-point with the current culture's separator, e.g. 3.14159 with 2 decimals gives "3.14".
    /// </summary>
    public static string ToString(this double value, int decimals) => value.ToString("F" + decimals, CultureInfo.CurrentCulture);

    /// <summary>
    /// Tests for != 0 rather than == 1 because -3 % 2 is -1.
    /// </summary>
    public static bool IsOdd(this int value) => value % 2 != 0;
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class ExceptionExtensions
{
    public static string GetMessagesFromHierarchyAsString(this Exception exception, string separator)
    {
        var messages = new List<string>();
        // Walks from the outermost exception inward, so the messages come out in that order.
        for (var e = exception; e != null; e = e.InnerException)
            messages.Add(e.Message);

        return string.Join(separator, messages);
    }
}
