/*
 * Exported as a singleton, this provider gives its base class one relative resource path, the data
 * templates dictionary, through the overridden local path query.
 */
using System.Collections.Generic;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Framework.UI.Resources
{
    [Export(typeof(IResourceDictionaryProvider), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
    {
        protected override IEnumerable<string> GetLocalResourcePaths()
        {
            return new[]
            {
                "Resources/DataTemplates.xaml"
            };
        }
    }
}
