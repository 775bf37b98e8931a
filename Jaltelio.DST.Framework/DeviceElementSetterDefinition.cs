/*
 * Describes one assignment made by a sequence step: the target element name, an optional
 * force-update flag, and the value as a DeviceElementProperty that is always built, so the
 * contract must supply one.
 */
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementSetterDefinition
    {
        public DeviceElementSetterDefinition(DeviceElementSetterDefinitionContract contract)
        {
            ElementName = contract.Element;
            ForceUpdate = contract.ForceUpdate;
            Value = new DeviceElementProperty(contract.Value);
        }

        public string ElementName { get; }
        public DeviceElementProperty Value { get; }
        public bool? ForceUpdate { get; }
    }
}
