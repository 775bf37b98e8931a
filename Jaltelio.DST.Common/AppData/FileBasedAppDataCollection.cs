/*
 * Stores each named value as its own JSON file in one folder, wrapped with the UTC time it was
 * written, and reads it back by the same name. Reads and writes on one instance share a lock, so
 * they never overlap. Both swallow every exception: a failed save is silent, and a failed or
 * missing read returns false with the default value.
 */
using System;
using System.IO;
using Jaltelio.DST.Json;

namespace Jaltelio.DST.AppData
{
    public class FileBasedAppDataCollection : IAppDataCollection
    {
        /// <summary>
        /// This is the shape of each file: the value plus its write time. TryGetValue does not read
        /// the time back.
        /// </summary>
        private class SettingsEntry<TValue>
        {
            public DateTime Timestamp { get; set; }

            public TValue Value { get; set; }
        }

        private object accessLock = new object();

        public FileBasedAppDataCollection(string directoryPath)
        {
            this.DirectoryPath = directoryPath;
        }

        public string DirectoryPath { get; }

        public void SetValue<TValue>(string name, TValue value)
        {
            lock (accessLock)
            {
                try
                {
                    var fileInfo = GetFileInfo(name);
                    var entry = new SettingsEntry<TValue>()
                    {
                        Timestamp = DateTime.UtcNow,
                        Value = value
                    };

                    JsonHelper.Save(entry,
                                    fileInfo.FullName,
                                    true,
                                    false) ;
                }
                catch
                {
                    // Ignore failure to save settings
                }
            }
        }

        public bool TryGetValue<TValue>(out TValue value, string name)
        {
            lock (accessLock)
            {
                try
                {
                    var fileInfo = GetFileInfo(name);
                    // A missing file is the normal not-set case, so it returns false without
                    // calling JsonHelper.
                    if (!fileInfo.Exists)
                    {
                        value = default;
                        return false;
                    }

                    // The file is read back as the same wrapper type. A file whose contents cannot
                    // be loaded as SettingsEntry<TValue> ends in the catch below.
                    var entry = JsonHelper.Load<SettingsEntry<TValue>>(fileInfo.FullName, checkSignature: false);
                    value = entry.Value;
                    return true;
                }
                catch (Exception)
                {
                    value = default;
                    return false;
                }
            }
        }

        private FileInfo GetFileInfo(string valueName)
        {
            // The name is used directly as the file name. For example, "Layout" maps to
            // <DirectoryPath>\Layout.json.
            return new FileInfo(Path.Combine(DirectoryPath, valueName + ".json"));
        }
    }
}
