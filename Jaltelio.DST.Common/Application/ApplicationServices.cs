/*
 * Each option reads and writes a named value in the user's app-data store, with a default when
 * unset: scaling 1.0, software rendering off, package download on startup off. Nothing is cached,
 * so every get reads the store. Only UIScaling raises a change event.
 */
using System;

using Jaltelio.DST.AppData;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Application
{
    /// <summary>
    /// The application options of the user, kept in the user's app data.
    /// </summary>
    [Export(typeof(IApplicationServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ApplicationServices : IApplicationServices
    {
        [Import(true)]
        private readonly IAppDataServices appDataServices;

        public event EventHandler UIScalingChanged;

        public double UIScaling
        {
            get => appDataServices.User.GetValue("ui-scaling", 1.0);
            set
            {
                // Exact comparison against the stored value: setting the same value again writes
                // nothing and raises no event.
                if (value == UIScaling)
                    return;

                appDataServices.User.SetValue("ui-scaling", value);
                UIScalingChanged?.Raise(this);
            }
        }

        public bool IsSoftwareRenderingForced
        {
            get => appDataServices.User.GetValue("software-rendering-forced", false);
            set => appDataServices.User.SetValue("software-rendering-forced", value);
        }

        public bool DownloadLatestSwPackagesOnStartup
        {
            get => appDataServices.User.GetValue("download-latest-sw-packages-on-startup", false);
            set => appDataServices.User.SetValue("download-latest-sw-packages-on-startup", value);
        }
    }
}
