/*
 * Event data carrying the id of the deleted site, fixed at construction.
 */
using System;

namespace Jaltelio.DST.Framework.Services
{
    public class SiteDeletedEventArgs : EventArgs
    {
        public SiteDeletedEventArgs(string siteId)
        {
            SiteId = siteId;
        }

        public string SiteId { get; }
    }
}
