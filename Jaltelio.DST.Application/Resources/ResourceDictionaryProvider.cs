/*
 * Exported as a singleton IResourceDictionaryProvider, it gives the base class two XAML paths, the
 * data templates and then the page templates, as a fixed array in that order.
 */
using System.Collections.Generic;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Application.Resources
{
    [Export(typeof(IResourceDictionaryProvider), ComponentLifeStyle.Singleton)]
    public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
    {
        #region Protected Methods

        protected override IEnumerable<string> GetLocalResourcePaths()
        {
            return new string[] {
                "Resources/DataTemplates.xaml",
                "Resources/PageTemplates.xaml"
            };
        }
        #endregion
    }
}
