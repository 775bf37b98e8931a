/*
 * Plain record of which site and device were last connected and when, with no behavior of its own.
 */
using System;
using Jaltelio.DST.Ioc;


namespace Jaltelio.DST.Application.ViewModels
{
    [Export(LifeStyle = ComponentLifeStyle.Transient)]
    public class NavigationPaneActiveConnectionInfo
    {
        public string SiteId { get; set; }

        public string DeviceId { get; set; }

        public DateTime LastConnectionTimestamp { get; set; }
    }
}
