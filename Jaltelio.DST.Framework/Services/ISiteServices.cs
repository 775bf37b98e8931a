/*
 * Manages sites. It exposes a default site id, creates, updates and deletes sites, and opens a
 * site's folder; events announce creation and deletion.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Services;

namespace Jaltelio.DST.Framework.Services
{
    public interface ISiteServices
    {
        string DefaultSiteId { get; }
        event EventHandler<SiteCreatedEventArgs> SiteCreated;
        event EventHandler<SiteDeletedEventArgs> SiteDeleted;

        Task InitializeAsync();

        /// <summary>
        /// includeDefault defaults to true, so the default site is in the array unless false is
        /// passed.
        /// </summary>
        ISite[] GetSites(bool includeDefault = true);
        ISite GetSite(string siteId);
        ISite GetDefaultSite();
        Task<ISite> CreateSiteAsync(string name);
        /// <summary>
        /// Takes an ISite whose settable Name may have been edited and returns the resulting site.
        /// </summary>
        Task<ISite> UpdateSiteAsync(ISite site);
        Task DeleteSiteAsync(string siteId);
        void OpenSiteFolderInFileExplorer(ISite site);
    }
}
