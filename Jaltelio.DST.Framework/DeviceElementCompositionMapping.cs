/*
 * One mapping case: the composed Value together with the element values that must all hold for it.
 * A missing element list becomes empty, which makes the case match unconditionally when the value
 * is read.
 */
using System.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCompositionMapping
    {
        public DeviceElementCompositionMapping(DeviceElementCompositionMappingContract contract)
        {
            Value = contract.Value;
            Elements = contract.Elements.OrEmpty()
                .Select(e => new DeviceElementCompositionMappingElement(e))
                .ToArray();
        }

        public object Value { get; }

        public DeviceElementCompositionMappingElement[] Elements { get; }
    }
}
