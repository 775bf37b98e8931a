using System.Linq;

using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Settings
{
    /// <summary>
    /// The settings of the application: every <see cref="SettingsRoot{TSettings}"/> reads its section
    /// (class name without "Settings") from the *.json files of the directories given to <see cref="Initialize"/>.
    /// </summary>
    public static class Config
    {
        private static readonly object configLock = new object();
        private static SettingsManager manager;

        // Providers may be created before Initialize (by a first access to XxxSettings._);
        // the files loaded later are fed into the same providers.
        private static SettingsManager Manager
        {
            get
            {
                lock (configLock)
                {
                    // Created under the lock so that concurrent first accesses share a single
                    // manager.
                    return manager ?? (manager = new SettingsManager());
                }
            }
        }

        /// <summary>
        /// Can be called more than once. Directories that are already known are skipped.
        /// </summary>
        public static void Initialize(params string[] directoryPaths)
        {
            Manager.AddDirectories(directoryPaths);
        }

        public static SettingsProvider<TSettings> GetProvider<TSettings>() where TSettings : SettingsRoot, new()
        {
            return Manager.GetProvider<TSettings>();
        }

        // "Section.Property" (or deeper), e.g. "$(Application.CandidateVersion)".
        public static T GetValue<T>(string path)
        {
            // For "Application.CandidateVersion", parts[0] picks the section by provider name and
            // each later part walks one nested property.
            var parts = path.Split('.');
            var section = Manager.GetSettingsRoot(parts[0]);
            if (section == null)
            {
                return default;
            }

            // Reads the current typed settings object, so it gives accepted values rather than raw
            // file text. An unknown section or property yields default(T).
            JToken token = JObject.FromObject(section);
            foreach (var part in parts.Skip(1))
            {
                token = (token as JObject)?[part];
                if (token == null)
                {
                    return default;
                }
            }

            return token.ToObject<T>();
        }
    }
}
