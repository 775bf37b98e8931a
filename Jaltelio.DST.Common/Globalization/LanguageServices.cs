/*
 * Loads and serves the translated UI strings. Initialize reads the literal constants marked with
 * StringIdAttribute on a source type and builds two built-in languages from them: English, from
 * the constants' values, and Developer, which maps each id to itself. It then loads the JSON
 * language files and picks the current language. GetString resolves a key to an id and a fallback
 * text, then tries the current language, the defaults and the fallback in turn. Keys it cannot
 * resolve are recorded and returned unchanged. SelectLanguage saves the choice in the user's app
 * data and raises LanguageChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using Jaltelio.DST.AppData;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Globalization
{
    /// <summary>
    /// The UI strings. A key is the name of a string constant of the source type (e.g. "Settings"),
    /// "#u_009808|fallback text", a string id ("u_001051"), or a plain text that is returned as it is.
    /// </summary>
    [Export(typeof(ILanguageServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class LanguageServices :
        ILanguageServices,
        ILoggable
    {
        //  Dependencies
        //
        [Import]
        private readonly IVersioningServices versioningServices;
        [Import]
        private readonly IAppDataServices appDataServices;


        //  Properties
        //
        public IEnumerable<string> LanguageIds => languages.Select(l => l.Id).ToArray();

        public IEnumerable<string> LanguageNames => languages.Select(l => l.Name).ToArray();

        public Language CurrentLanguage { get; private set; }

        public IEnumerable<string> StringNames => idsByName.Keys.ToArray();

        public IEnumerable<string> StringIds => defaultsById.Keys.ToArray();


        //  Events
        //
        public event EventHandler LanguageChanged;


        //  Methods
        //
        public void Initialize(
            Type sourceType,
            DirectoryInfo languageDirectory)
        {
            // Only public static literal fields, that is constants, that carry the attribute are
            // read; static readonly fields are skipped.
            foreach (var field in sourceType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = field.GetCustomAttribute<StringIdAttribute>();
                if (attribute == null || !field.IsLiteral)
                    continue;

                // Indexer assignment, so a repeated id or name overwrites the earlier entry
                // instead of throwing.
                idsByName[field.Name] = attribute.Id;
                defaultsById[attribute.Id] = (string)field.GetRawConstantValue();
            }

            // A second call rebuilds the language list, while the string tables keep their earlier
            // entries.
            languages.Clear();
            // Gets a copy of the defaults, so changes to a language's strings leave defaultsById
            // untouched.
            languages.Add(new Language(new LanguageContract { Name = EnglishName, Id = EnglishId, Strings = new Dictionary<string, string>(defaultsById) }));
            languages.Add(new Language(new LanguageContract { Name = DeveloperName, Id = DeveloperId, Strings = defaultsById.Keys.ToDictionary(id => id, id => id) }));

            var files = languageDirectory != null && languageDirectory.Exists
                ? languageDirectory.GetFiles("*.json")
                : new FileInfo[0];

            // Files are sorted by name so the load order is the same on every run; a later file
            // with the same id replaces the earlier language but takes over its strings.
            foreach (var file in files.OrderBy(f => f.Name))
            {
                var contract = versioningServices.LoadContract(typeof(LanguageContract), file) as LanguageContract;
                // A file that fails to load, or that has no id, is logged and skipped.
                if (contract?.Id == null)
                {
                    this.LogError($"Unable to load language file \"{file.FullName}\".");
                    continue;
                }

                contract.Strings = contract.Strings ?? new Dictionary<string, string>();

                // A file of the same language completes and overrides the built-in strings.
                var existing = languages.FirstOrDefault(l => l.Id == contract.Id);
                if (existing != null)
                {
                    languages.Remove(existing);
                    // Only ids in defaultsById are carried over, and only where the file lacks
                    // them, so the file's own entries win.
                    foreach (var id in defaultsById.Keys)
                    {
                        var text = existing.GetString(id);
                        if (text != null && !contract.Strings.ContainsKey(id))
                            contract.Strings[id] = text;
                    }
                }

                languages.Add(new Language(contract));
            }

            // The language chosen last, kept in the user's app data, else the default one.
            CurrentLanguage = FindLanguage(appDataServices.User.GetValue("language", (string)null))
                ?? FindLanguage(GlobalizationSettings._.DefaultLanguage) ?? FindLanguage(EnglishId);

            // CurrentLanguage is never null here, because a language with the English id is always
            // in the list.
            this.LogInfo($"Languages: {string.Join(", ", LanguageNames)}; current: \"{CurrentLanguage.Name}\".");
        }

        public string GetString(
            string stringId)
        {
            if (stringId == null)
                return null;

            string id;
            string fallback;

            // For example "#abc|Save" gives id abc and fallback Save; "#abc" with no separator
            // uses abc as its own fallback.
            if (stringId.StartsWith("#"))
            {
                var separator = stringId.IndexOf('|');
                id = separator < 0 ? stringId.Substring(1) : stringId.Substring(1, separator - 1);
                fallback = separator < 0 ? id : stringId.Substring(separator + 1);
            }
            else if (idsByName.TryGetValue(stringId, out id))
            {
                // A name maps to its id, and the constant's value serves as the fallback.
                fallback = defaultsById[id];
            }
            else if (defaultsById.TryGetValue(stringId, out fallback))
            {
                id = stringId;
            }
            else
            {
                // The lock guards looseStrings against concurrent callers, the same lock
                // GetLooseStrings takes; the set keeps each text once.
                lock (looseStrings)
                    looseStrings.Add(stringId);

                return stringId;
            }

            // A string missing from the current language falls back to the English default, then
            // to the key's fallback, which only a # key with an unknown id reaches.
            return CurrentLanguage?.GetString(id) ?? defaultsById.GetValueOrDefault(id) ?? fallback;
        }

        public string Format(
            string stringId,
            params object[] args)
        {
            var format = GetString(stringId);
            // Without arguments the string is returned unformatted, so its braces need no
            // escaping.
            if (format == null || args == null || args.Length == 0)
                return format;

            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, args);
            }
            catch (FormatException)
            {
                // A translation with broken placeholders is logged and shown unformatted instead
                // of throwing.
                this.LogWarning($"Invalid format string for \"{stringId}\": \"{format}\".");
                return format;
            }
        }

        public StringProxy CreateProxy(
            string stringId,
            params object[] args)
        {
            return new StringProxy(this, stringId, args);
        }

        public void SelectLanguage(
            string languageId)
        {
            var language = FindLanguage(languageId);
            if (language == null)
            {
                this.LogWarning($"Unknown language: \"{languageId}\".");
                return;
            }

            // Selecting the current language again neither saves anything nor raises
            // LanguageChanged.
            if (language == CurrentLanguage)
                return;

            this.LogInfo($"Changing language to \"{language.Name}\".");
            CurrentLanguage = language;
            // Saved by id, which Initialize reads back under the same key to pick the language.
            appDataServices.User.SetValue("language", language.Id);
            LanguageChanged?.Raise(this);
        }

        // The texts asked for that are neither string names nor ids (not translated).
        public string[] GetLooseStrings()
        {
            lock (looseStrings)
                return looseStrings.OrderBy(s => s).ToArray();
        }


        //  Implementation
        //
        // By id or by name (the settings page selects by name).
        private Language FindLanguage(
            string languageIdOrName)
        {
            if (string.IsNullOrEmpty(languageIdOrName))
                return null;

            // A match on id wins over a match on name; both comparisons ignore case.
            return languages.FirstOrDefault(l => string.Equals(l.Id, languageIdOrName, StringComparison.OrdinalIgnoreCase))
                ?? languages.FirstOrDefault(l => string.Equals(l.Name, languageIdOrName, StringComparison.OrdinalIgnoreCase));
        }


        //  Constants
        //
        private const string EnglishId = "en";
        private const string EnglishName = "English";
        private const string DeveloperId = "developer";
        private const string DeveloperName = "Developer";


        //  Fields
        //
        private readonly Dictionary<string, string> idsByName = new Dictionary<string, string>();
        /// <summary>
        /// Constant values by id; every language loaded from a file is completed against these ids.
        /// </summary>
        private readonly Dictionary<string, string> defaultsById = new Dictionary<string, string>();
        private readonly List<Language> languages = new List<Language>();
        private readonly HashSet<string> looseStrings = new HashSet<string>();
    }
}
