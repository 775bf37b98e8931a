/*
 * Declares the storage operations the program relies on. These are its content root folders,
 * asynchronous reading, writing and deleting of site contracts (deleting by site id), opening a
 * site's or a device's folder in the file explorer, and finding and writing event log item
 * contracts.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework.Storage
{
    public interface IStorageServices
    {
        DirectoryInfo GetContentRootFolder();
        DirectoryInfo GetDynamicContentRootFolder();

        Task<SiteContract[]> ReadSiteContractsAsync();
        Task WriteSiteContractAsync(SiteContract siteContract);
        Task DeleteSiteContractAsync(string siteId);
        void OpenSiteFolderInFileExplorer(string siteId);
        void OpenDeviceFolderInFileExplorer(string siteId, string deviceId);

        IEnumerable<EventLogItemContract> FindEventLogItemContract(EventLogQuery query);
        Task WriteEventLogItemContractAsync(EventLogItemContract contract);
    }
}
