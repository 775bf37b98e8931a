/*
 * Lays out user data under one root folder, taken from the "user-data-root" environment path or
 * else a folder in My Documents. Sites live in Sites/<siteId>/site.json with device folders below,
 * and site contracts are read and written through the versioning services. Event log items are
 * appended as single JSON lines to one file per UTC day. A semaphore serialises those appends with
 * the reads that filter and sort items for a query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Application.Environment;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.IO;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Versioning;
using Newtonsoft.Json;

namespace Jaltelio.DST.Services.Storage
{
    /// <summary>
    /// Keeps the user data: one folder per site (with its site file and device folders), the event log as one
    /// file of JSON lines per day, and the folders that downloads go to.
    /// </summary>
    [Export(typeof(IStorageServices), AsSelf = true, LifeStyle = ComponentLifeStyle.Singleton)]
    public class StorageServices : IStorageServices, ILoggable
    {
        private const string SiteFileName = "site.json";

        private readonly SemaphoreSlim _eventLogLock = new SemaphoreSlim(1, 1);

        [Import] private readonly IEnvironmentServices _environmentServices;
        [Import] private readonly IContentServices _contentServices;
        [Import] private readonly IVersioningServices _versioningServices;

        public DirectoryInfo GetUserDataRootFolder()
        {
            // A configured "user-data-root" path takes priority, and only a null value falls back
            // to the default folder.
            var path = _environmentServices.GetPath("user-data-root")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Jaltelio DST");
            return DirectoryHelper.Get(path).Ensure();
        }

        public DirectoryInfo GetContentRootFolder()
        {
            return _contentServices.GetContentDirectory("Resources").Parent;
        }

        public DirectoryInfo GetDynamicContentRootFolder()
        {
            // Dynamic content such as firmware packages is stored under the same root as user
            // data.
            return GetUserDataRootFolder();
        }

        #region Sites and devices

        private DirectoryInfo GetSitesFolder() => GetUserDataRootFolder().GetDirectory("Sites");

        private DirectoryInfo GetSiteFolder(string siteId) => GetSitesFolder().GetDirectory(siteId);

        /// <summary>
        /// A device folder is Sites/&lt;siteId&gt;/Devices/&lt;deviceId&gt;, so deleting a site
        /// also removes its device folders.
        /// </summary>
        private DirectoryInfo GetDeviceFolder(string siteId, string deviceId) => GetSiteFolder(siteId).GetDirectory("Devices").GetDirectory(deviceId);

        public async Task<SiteContract[]> ReadSiteContractsAsync()
        {
            var contracts = new List<SiteContract>();
            // Site folders without a site.json are skipped. An exception from LoadContractAsync
            // stops the whole read, because nothing here catches it.
            foreach (var siteFolder in GetSitesFolder().GetDirectoriesOrEmpty())
            {
                var file = siteFolder.GetFile(SiteFileName);
                if (!file.Exists)
                {
                    continue;
                }

                contracts.Add(await _versioningServices.LoadContractAsync<SiteContract>(file));
            }

            return contracts.ToArray();
        }

        public async Task WriteSiteContractAsync(SiteContract siteContract)
        {
            // The folder is named by the contract's id, so writing a contract with an existing id
            // replaces that site's file.
            await _versioningServices.SaveContractAsync(siteContract, GetSiteFolder(siteContract.Id).Ensure().GetFile(SiteFileName));
        }

        public async Task DeleteSiteContractAsync(string siteId)
        {
            var folder = GetSiteFolder(siteId);
            if (folder.Exists)
            {
                folder.Delete(true);
            }
        }

        public void OpenSiteFolderInFileExplorer(string siteId)
        {
            OpenFolder(GetSiteFolder(siteId).Ensure());
        }

        public void OpenDeviceFolderInFileExplorer(string siteId, string deviceId)
        {
            OpenFolder(GetDeviceFolder(siteId, deviceId).Ensure());
        }

        private void OpenFolder(DirectoryInfo folder)
        {
            this.LogInfo($"Opening folder: \"{folder.FullName}\".");
            // UseShellExecute lets the shell open the folder path with its default handler instead
            // of starting it as a program.
            Process.Start(new ProcessStartInfo(folder.FullName) { UseShellExecute = true });
        }

        #endregion

        #region Event log

        private DirectoryInfo GetEventLogFolder() => GetUserDataRootFolder().GetDirectory("EventLog");

        public async Task WriteEventLogItemContractAsync(EventLogItemContract contract)
        {
            // The day file comes from the UTC date. An item stamped 01:00 local time at UTC+2 is
            // 23:00 UTC the day before, so it goes into the previous day's file.
            var file = GetEventLogFolder().Ensure().GetFile($"{contract.Timestamp.ToUniversalTime():yyyy-MM-dd}.log");
            // Formatting.None keeps each item on one line, which lets the reader split the file
            // with ReadAllLines. Serialising happens before the lock, so the lock only covers the
            // write.
            var line = JsonConvert.SerializeObject(contract, Formatting.None, JsonHelper.SerializerSettings) + Environment.NewLine;

            await _eventLogLock.WaitAsync();
            try
            {
                File.AppendAllText(file.FullName, line);
            }
            finally
            {
                _eventLogLock.Release();
            }
        }

        public IEnumerable<EventLogItemContract> FindEventLogItemContract(EventLogQuery query)
        {
            var folder = GetEventLogFolder();
            if (!folder.Exists)
            {
                return new EventLogItemContract[0];
            }

            // yyyy-MM-dd names sort in date order under ordinal comparison, so whole days outside
            // the range are skipped. Exact timestamps are checked again after parsing.
            var files = folder.GetFiles("*.log")
                .Where(f => !query.MinTimestamp.HasValue || string.CompareOrdinal(Path.GetFileNameWithoutExtension(f.Name), query.MinTimestamp.Value.ToUniversalTime().ToString("yyyy-MM-dd")) >= 0)
                .Where(f => !query.MaxTimestamp.HasValue || string.CompareOrdinal(Path.GetFileNameWithoutExtension(f.Name), query.MaxTimestamp.Value.ToUniversalTime().ToString("yyyy-MM-dd")) <= 0)
                .ToArray();

            var contracts = new List<EventLogItemContract>();
            foreach (var file in files)
            {
                string[] lines;
                // This blocking Wait uses the same semaphore as the asynchronous write, so a file
                // is never read while a line is being appended to it.
                _eventLogLock.Wait();
                try
                {
                    lines = File.ReadAllLines(file.FullName);
                }
                finally
                {
                    _eventLogLock.Release();
                }

                // Blank lines are ignored. A line that fails to parse is logged and skipped, and
                // the other lines of that file are still returned.
                foreach (var line in lines.Where(l => !string.IsNullOrWhiteSpace(l)))
                {
                    try
                    {
                        contracts.Add(JsonConvert.DeserializeObject<EventLogItemContract>(line, JsonHelper.SerializerSettings));
                    }
                    catch (Exception ex)
                    {
                        this.LogWarning($"Skipping unreadable event log line in: \"{file.FullName}\". Reason: {ex.Message}");
                    }
                }
            }

            // An empty TypeIds, DeviceIds or SiteIds list means no filter on that field. The items
            // of all matching files are merged and sorted by timestamp.
            return contracts
                .Where(c => !query.MinTimestamp.HasValue || c.Timestamp >= query.MinTimestamp.Value)
                .Where(c => !query.MaxTimestamp.HasValue || c.Timestamp <= query.MaxTimestamp.Value)
                .Where(c => query.TypeIds.Count == 0 || query.TypeIds.Contains(c.TypeId))
                .Where(c => query.DeviceIds.Count == 0 || query.DeviceIds.Contains(c.DeviceId))
                .Where(c => query.SiteIds.Count == 0 || query.SiteIds.Contains(c.SiteId))
                .OrderBy(c => c.Timestamp)
                .ToArray();
        }

        #endregion
    }
}
