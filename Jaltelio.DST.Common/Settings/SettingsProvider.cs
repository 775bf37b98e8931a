/*
 * Turns one named JSON section into a typed settings object and keeps it current. On construction,
 * and whenever the source reports a change, the section is fetched, its string values get
 * environment variables and $(path) references expanded, and it is deserialized to TSettings and
 * validated. Only after all of that succeeds does it replace Settings and raise Changed. If the
 * first load fails, Settings falls back to a default-constructed instance; a failed later load
 * keeps the previous value.
 */
using System;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Settings.Validation;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Settings
{
    public partial class SettingsProvider<TSettings>: ISettingsProvider, ILoggable where TSettings: SettingsRoot, new()
    {
        private readonly ISettingsSource source;

        /// <summary>
        /// Every occurrence of "Settings" is removed from the type name, so DatabaseSettings maps
        /// to the property "Database".
        /// </summary>
        public static string Name => typeof(TSettings).Name.Replace("Settings", "");
        
        public SettingsProvider(ISettingsSource source)
        {
            this.source = source;
            
            // 設定が変わった時
            this.source.Changed += (_, __) =>
            {
                // The result is ignored here; a failed reload just keeps the current Settings.
                UpdateSettings();
            };
            
            if (!UpdateSettings())
            {
                // Without this, Settings would stay null when the section is missing or invalid at
                // startup.
                this.Settings = Activator.CreateInstance<TSettings>();
            }
        }
        
        public TSettings Settings { get; private set; }

        // 読み込みなおす
        // Config全体の読み込みではなく、自分自身だけ
        public event EventHandler Changed;
        
        private bool UpdateSettings()
        {
            // ここのLoadSettingsやってるあいだにJObjectが書き換われて作動する
            var settings = this.LoadSettings();
            // Null comes from a missing section or from a caught fetch or deserialization error.
            if (settings is null)
            {
                return false;
            }
            
            // 検証する
            if (!ValidateSettings(settings))
            {
                return false;
            }
            
            this.Settings = settings;
            try
            {
                // Listener errors are logged and do not undo the new Settings.
                this.Changed?.Raise(this);
            }
            catch (Exception e)
            {
                this.LogError($"An error occured when notifying settings changed. {e.Message}.");
            }

            return true;
        }
        
        // 配列はプロパティ単位上書き
        private TSettings LoadSettings()
        {
            // プロパティが返ってくる。ネストはJObjectになったり。
            JObject root;
            try
            {
                root = source.GetSettings();
                // Expansion rewrites the fetched object before it is deserialized.
                ExpandVariables(root);
                // ここで値が取得できなくてNullReferenceExceptoinになったらプロパティ名ミスってないか確認する。
                // JObject直下のプロパティはJObjectの場合もあるが、だいたい名前空間名にする。
                return root?.ToObject<TSettings>();
            }
            catch (Exception e)
            {
                this.LogError($"Failed to unpack settings: \"{Name}\". Reason: {e.Message}");
                return null;
            }
        }

        private void ExpandVariables(JObject jObject)
        {
            if (jObject is null)
            {
                return;
            }
            // 環境変数を展開する
            JsonHelper.ExpandEnvironmentVariables(jObject);

            foreach (var jProperty in jObject.Properties())
            {
                // Each property value is replaced by its expanded form, so nested objects and
                // arrays come back rewritten.
                jProperty.Value = this.ExpandToken(jProperty.Value);
            }
        }

        private JToken ExpandToken(JToken jToken)
        {
            switch (jToken.Type)
            {
                case JTokenType.Object:
                {
                    // The converted object is expanded and returned in place of the original
                    // token.
                    var jObj = jToken.ToObject<JObject>();
                    this.ExpandVariables(jObj);
                    return jObj;
                }
                case JTokenType.Array:
                {
                    var jArray = jToken.ToObject<JArray>();
                    for (var i = 0; i < jArray.Count; i++)
                    {
                        jArray[i] = this.ExpandToken(jArray[i]);
                    }
                    return jArray;
                }
                case JTokenType.String:
                    return this.ExpandString(jToken.ToObject<string>());
                default:
                    return jToken;
            }
        }

        private string ExpandString(string original)
        {
            var working = original;
            
            var current = 0;
            while (true)
            {
                var index = working.IndexOf('$', current);
                if (index < 0)
                {
                    break;
                }

                // A '$' needs at least two following characters to start a reference. In "ab$("
                // the '$' is at 2, which is past Length - 3 = 1, so scanning stops.
                if (index > working.Length - 3)
                {
                    break;
                }
                
                // A backslash before '$' leaves the text unexpanded, with the backslash kept.
                if (index > 0 && working[index - 1] == '\\')
                {
                    current = index + 1;
                    continue;
                }
                
                if (working[index + 1] != '(')
                {
                    current = index + 1;
                    continue;
                }

                // In "a$(x.y)b" the '$' is at 1 and the ')' is at 6, so the path is "x.y". The six
                // characters "$(x.y)" are replaced by the looked-up value, or removed when it is
                // null.
                var last = working.IndexOf(')', index + 2);
                if (last < 0)
                {
                    // A reference without a closing ')' ends expansion and leaves the rest of the
                    // string unchanged.
                    break;
                }

                var path = working.Substring(index + 2, last - index - 2);

                var value = Config.GetValue<string>(path);


                working = working.Remove(index, last + 1 - index).Insert(index, value ?? string.Empty);
                // Scanning resumes after the inserted value, so text inside that value is not
                // expanded again.
                current = index + (value?.Length ?? 0);
            }

            return working;
        }

        SettingsRoot ISettingsProvider.GetSettings()
        {
            return this.Settings;
        }
    }
}
