/*
 * Keeps every site in memory keyed by id, loads them from storage in InitializeAsync, and writes
 * changes back through the storage service. If the stored sites can't be read, a default site
 * contract is made in memory only. If no loaded site is marked default, a new default site is
 * created and persisted. Creating or deleting a site raises the matching .NET event and enqueues a
 * "site-created" or "site-deleted" event on the "global" automation context when that context
 * exists. InitializeAsync must run before DefaultSiteId and GetDefaultSite return a value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Domain.Services
{
    [Export(typeof(ISiteServices), LifeStyle = ComponentLifeStyle.Singleton)]
    internal class SiteServices : ISiteServices, ILoggable
    {
        /// <summary>
        /// Null until InitializeAsync sets it. After that it holds the id of the first site flagged
        /// as default.
        /// </summary>
        private string defaultSiteId;

        public string DefaultSiteId => defaultSiteId;

        public event EventHandler<SiteCreatedEventArgs> SiteCreated;
        public event EventHandler<SiteDeletedEventArgs> SiteDeleted;

        #region Import

        [Import] private readonly IStorageServices storageServices;
        [Import] private readonly IAutomationServices automationServices;
        [Import] private readonly SiteFactory siteFactory;

        #endregion
        #region Private fields

        private readonly Dictionary<string, Site> sitesById = new Dictionary<string, Site>();

        #endregion
        #region Initialization

        /// <summary>
        /// Load all sites from storage.
        /// </summary>
        public async Task InitializeAsync()
        {
            SiteContract[] siteContracts;

            try
            {
                siteContracts = await storageServices.ReadSiteContractsAsync();
            }
            catch (Exception ex)
            {
                // The fallback contract gets a fresh id and is never written to storage here, so
                // it persists only if it is later updated.
                this.LogError(ex, "Unable to read site contracts. Create a default site in memory");

                siteContracts = new[]
                {
                    new SiteContract
                    {
                        Id = UniqueIdHelper.NewString(),
                        Name = "default",
                        IsDefault = true
                    }
                };
            }

            // CreateSiteFromContract adds each site to sitesById as a side effect.
            Site[] sites = siteContracts.Select(CreateSiteFromContract).ToArray();

            // If several sites are flagged default, the first one in contract order wins.
            defaultSiteId = sites.FirstOrDefault(s => s.IsDefault)?.Id;

            if (defaultSiteId == null)
            {
                // Uses the private overload, so the new default site is persisted and announced
                // like any other created site.
                defaultSiteId = (await CreateSiteAsync("default", true)).Id;
            }
        }

        #endregion

        #region ISiteManager

        /// <summary>
        /// Get all sites.
        /// </summary>
        /// <returns></returns>
        public ISite[] GetSites(bool includeDefault = false)
        {
            // Default sites are left out unless includeDefault is true. The result is a new array,
            // so callers can't change the cache through it.
            ISite[] sites = sitesById.Values.Where(s => !s.IsDefault | includeDefault).ToArray();
            return sites;
        }
        /// <summary>
        /// Get site by id.
        /// </summary>
        /// <param name="siteId">Id of site to get.</param>
        /// <returns></returns>
        public ISite GetSite(string siteId)
        {
            // An unknown id gives null.
            return sitesById.GetValueOrDefault(siteId);
        }
        /// <summary>
        /// Gets default site.
        /// </summary>
        /// <returns></returns>
        public ISite GetDefaultSite()
        {
            return GetSite(defaultSiteId);
        }
        /// <summary>
        /// Creates a new site.
        /// </summary>
        /// <param name="name">Name of new site.</param>
        public async Task<ISite> CreateSiteAsync(string name)
        {
            // Sites created through this public method are never the default.
            return await CreateSiteAsync(name, false);
        }
        /// <summary>
        /// Saves site.
        /// </summary>
        /// <param name="site">Site to save.</param>
        public async Task<ISite> UpdateSiteAsync(ISite site)
        {
            // Only storage is written. The caller's instance is what callers using GetSite already
            // hold, and no event is raised.
            SiteContract siteContract = site.ToContract();

            await storageServices.WriteSiteContractAsync(siteContract);

            this.LogInfo($"Site updated: \"{site.Name}\" ({site.Id}).");

            return site;
        }
        /// <summary>
        /// Deletes a site.
        /// </summary>
        /// <param name="siteId">Id of site to delete.</param>
        public async Task DeleteSiteAsync(string siteId)
        {
            ISite site = GetSite(siteId);

            // Unknown ids and the default site are logged and ignored, with no exception thrown.
            if (site == null)
            {
                this.LogError($"Cannot delete the unknown site: {siteId}.");
                return;
            }

            if (site.IsDefault)
            {
                this.LogError("Cannot delete the default site.");
                return;
            }

            // Storage is deleted first. If that throws, the site stays in memory and no events are
            // raised.
            await storageServices.DeleteSiteContractAsync(siteId);

            sitesById.Remove(siteId);

            this.LogInfo($"Site deleted: \"{site.Name}\" ({site.Id}).");

            // Handlers run after the site is removed from sitesById but before it is disposed.
            RaiseSiteDeleted(site);

            var context = automationServices.GetContext("global");

            // Only the id is sent here, while site creation sends the whole contract.
            context?.EnqueueEvent("site-deleted", siteId);

            site.Dispose();
        }
        /// <summary>
        /// Opens the site folder in the File Explorer.
        /// </summary>
        /// <param name="site">Site to open in File Explorer.</param>
        public void OpenSiteFolderInFileExplorer(ISite site)
        {
            this.storageServices.OpenSiteFolderInFileExplorer(site.Id);
        }

        #endregion

        #region SiteManager

        private async Task<Site> CreateSiteAsync(string name, bool isDefault)
        {
            // A null or whitespace name throws before anything is created or stored.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException(nameof(name));

            Site site = siteFactory.Create();

            site.Create(UniqueIdHelper.NewString(), name, isDefault);

            SiteContract siteContract = site.ToContract();

            // Written to storage before being cached, so a failed write leaves no site in memory
            // and raises no events.
            await storageServices.WriteSiteContractAsync(siteContract);

            sitesById.Add(site.Id, site);

            this.LogInfo($"Site created: \"{site.Name}\" ({site.Id}).");

            RaiseSiteCreated(site);

            var context = automationServices.GetContext("global");

            context?.EnqueueEvent("site-created", siteContract);

            return site;
        }

        /// <summary>
        /// Used only while loading from storage, so it neither writes to storage nor raises
        /// SiteCreated.
        /// </summary>
        private Site CreateSiteFromContract(SiteContract siteContract)
        {
            Site site = siteFactory.Create();

            site.Load(siteContract);

            sitesById.Add(site.Id, site);

            this.LogInfo($"Site loaded: \"{site.Name}\" ({site.Id}).");

            return site;
        }

        #endregion

        #region RaiseEvents

        private void RaiseSiteCreated(ISite site)
        {
            SiteCreated.Raise(this, new SiteCreatedEventArgs(site.Id));
        }
        private void RaiseSiteDeleted(ISite site)
        {
            SiteDeleted.Raise(this, new SiteDeletedEventArgs(site.Id));
        }
        #endregion

        #region Factories

        /// <summary>
        /// Composition factory for Site instances, which are then set up by either Create or Load.
        /// </summary>
        [Export]
        private class SiteFactory : CompositionFactory<Site>
        {
            public SiteFactory() : base(null)
            {
            }
        }

        #endregion
    }
}
