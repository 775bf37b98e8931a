/*
 * Supplies the alarms activity's resource dictionary paths through the shared resource provider
 * base, exported as a single IResourceDictionaryProvider instance.
 */
namespace Jaltelio.DST.Activities.Alarms.Resources
{
    using System.Collections.Generic;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Resources;

    /// <summary>
    /// Provides resource dictionaries for the alarms activity.
    /// </summary>
    /// <seealso cref="Jaltelio.DST.Resources.ResourceDictionaryProviderBase" />
    [Export(typeof(IResourceDictionaryProvider), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
    {
        /// <inheritdoc />
        protected override IEnumerable<string> GetLocalResourcePaths()
        {
            // Data templates are yielded before the activity styling, and the iterator yields the
            // paths again each time the sequence is enumerated.
            yield return "Resources/DataTemplates.xaml";
            yield return "Resources/AlarmsActivityStyling.xaml";
        }
    }
}
