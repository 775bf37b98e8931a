/*
 * Registers, as one shared provider, the two local XAML resource dictionaries of this module: the
 * data templates and the styling used by the simulator HMI.
 */
using System.Collections.Generic;

using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Resources;


namespace Jaltelio.DST.Services.Simulation.Resources
{
    [Export(typeof(IResourceDictionaryProvider), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ResourceDictionaryProvider : ResourceDictionaryProviderBase
    {
        protected override IEnumerable<string> GetLocalResourcePaths()
        {
            return new string[]
            {
                "Resources/DataTemplates.xaml",
                "Resources/SimulatorHMIStyling.xaml"
            };
        }
    }
}
