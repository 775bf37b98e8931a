/*
 * Holds a fixed snapshot of component definitions; ToArray copies the sequence, so later additions
 * to the builder's list do not reach a built catalog.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.Ioc
{
    public class ComponentCatalog : IComponentCatalog
    {
        //  Constructor
        //
        public ComponentCatalog(
            IEnumerable<ComponentDefinition> componentDefinitions)
        {
            ComponentDefinitions = componentDefinitions.ToArray();
        }


        //  Properties
        //
        public IEnumerable<ComponentDefinition> ComponentDefinitions { get; }
    }
}
