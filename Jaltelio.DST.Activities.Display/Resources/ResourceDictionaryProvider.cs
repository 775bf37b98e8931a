/*
 * Registers one shared provider that hands the base class this module's two XAML resource
 * dictionaries, data templates and display activity styling.
 */
namespace Jaltelio.DST.Activities.Display.Resources;

using System.Collections.Generic;
using Ioc;
using Jaltelio.DST.Resources;

[Export(typeof(IResourceDictionaryProvider), LifeStyle = ComponentLifeStyle.Singleton)]
public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
{
    protected override IEnumerable<string> GetLocalResourcePaths()
    {
        return
        [
            "Resources/DataTemplates.xaml",
            "Resources/DisplayActivityStyling.xaml"
        ];
    }
}
