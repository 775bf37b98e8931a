/*
 * Supplies the base provider with two relative XAML resource dictionary paths for the messages
 * activity, exported as the single shared IResourceDictionaryProvider instance.
 */
using Jaltelio.DST.Ioc;
using System.Collections.Generic;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Activities.Messages.Resources
{
    [Export(typeof(IResourceDictionaryProvider), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
    {
        protected override IEnumerable<string> GetLocalResourcePaths()
        {
            return new []{
                    "Resources/DataTemplates.xaml",
                    "Resources/MessagesActivityStyling.xaml"
                };
        }
    }
}
