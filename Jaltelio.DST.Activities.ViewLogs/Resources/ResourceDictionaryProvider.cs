/*
 * Registers a single shared provider that gives the base class the relative paths of this
 * activity's two XAML resource files.
 */
using System.Collections.Generic;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Activities.ViewLogs.Resources;

[Export(typeof(IResourceDictionaryProvider), LifeStyle = ComponentLifeStyle.Singleton)]
public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
{
    protected override IEnumerable<string> GetLocalResourcePaths()
    {
        yield return @"Resources/DataTemplates.xaml";
        yield return @"Resources/ViewLogsActivityStyling.xaml";
    }
}
