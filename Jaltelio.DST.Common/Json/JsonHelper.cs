/*
 * Reads and writes JSON through Newtonsoft.Json with one shared settings object that turns off
 * type name handling, so no type names are written or honored from input. Load and Save open files
 * and hand over to the Deserialize and Serialize stream extensions, which leave the stream open
 * for the caller to close. Both extensions reject the signature option. ExpandEnvironmentVariables
 * walks a token tree and replaces string values in place.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Json
{
    public static class JsonHelper
    {
        public static JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None
        };

        public static T Load<T>(string path, bool checkSignature = false)
        {
            using (var stream = File.OpenRead(path))
            {
                return stream.Deserialize<T>(checkSignature);
            }
        }

        public static void Save(object value, string path, bool indented = true, bool sign = false)
        {
            var file = new FileInfo(path);
            // Missing parent directories are created first, and Create truncates an existing file.
            file.Directory?.Create();

            using (var stream = file.Create())
            {
                value.Serialize(stream, indented, sign);
            }
        }

        public static string ToJson(object value, bool indented = false)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None, SerializerSettings);
        }

        public static JObject ToJObject(object value)
        {
            // A null value maps to null instead of an empty object.
            return value == null ? null : JObject.FromObject(value, JsonSerializer.Create(SerializerSettings));
        }

        public static object Deserialize(JObject jObject, Type type)
        {
            return jObject?.ToObject(type, JsonSerializer.Create(SerializerSettings));
        }

        /// <summary>
        /// Expands %VARIABLE% in every string value of the object (in place).
        /// </summary>
        public static void ExpandEnvironmentVariables(JToken token)
        {
            // Only objects and arrays are walked; a token that is itself a string is not changed,
            // since there is no container to store the result in. For example "%TEMP%\x" becomes
            // the temp path followed by "\x", and unknown variables stay as written.
            switch (token)
            {
                case JObject jObject:
                    foreach (var property in jObject.Properties())
                    {
                        // The value is replaced through the property, because changing the string
                        // token alone would not update its parent.
                        if (property.Value.Type == JTokenType.String)
                            property.Value = Environment.ExpandEnvironmentVariables((string)property.Value);
                        else
                            ExpandEnvironmentVariables(property.Value);
                    }
                    break;

                case JArray jArray:
                    for (var i = 0; i < jArray.Count; i++)
                    {
                        if (jArray[i].Type == JTokenType.String)
                            jArray[i] = Environment.ExpandEnvironmentVariables((string)jArray[i]);
                        else
                            ExpandEnvironmentVariables(jArray[i]);
                    }
                    break;
            }
        }

        // No signed JSON files exist here: a signature can be neither checked nor written.
        public static T Deserialize<T>(this Stream stream, bool checkSignature)
        {
            if (checkSignature)
                throw new NotSupportedException("Signed JSON files are not supported.");

            // leaveOpen keeps the caller's stream open after the reader is disposed; the encoding
            // is taken from a byte order mark and is UTF-8 otherwise.
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return JsonSerializer.Create(SerializerSettings).Deserialize<T>(jsonReader);
            }
        }

        public static void Serialize(this object value, Stream stream, bool indented, bool sign)
        {
            if (sign)
                throw new NotSupportedException("Signed JSON files are not supported.");

            // UTF8Encoding(false) writes no byte order mark, and disposing the writers flushes the
            // text while the stream stays open.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (var jsonWriter = new JsonTextWriter(writer) { Formatting = indented ? Formatting.Indented : Formatting.None })
            {
                JsonSerializer.Create(SerializerSettings).Serialize(jsonWriter, value);
            }
        }
    }
}
