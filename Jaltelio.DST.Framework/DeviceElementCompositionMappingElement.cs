/*
 * Names another device element and the property its value must equal for the mapping to match,
 * which is also the value written to it when the mapping is set.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCompositionMappingElement
    {
        public DeviceElementCompositionMappingElement(DeviceElementCompositionMappingElementContract contract)
        {
            Name = contract.Name;
            Value = new DeviceElementProperty(contract.Value);
        }

        public string Name { get; }

        public DeviceElementProperty Value { get; }
    }
}
