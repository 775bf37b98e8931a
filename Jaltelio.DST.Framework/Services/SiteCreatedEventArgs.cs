/*
 * Event data carrying the id of the created site, fixed at construction.
 */
using System;

namespace Jaltelio.DST.Framework.Services
{
    public class SiteCreatedEventArgs : EventArgs
    {
        public SiteCreatedEventArgs(string siteId)
        {
            SiteId = siteId;
        }

        public string SiteId { get; }
    }
}
