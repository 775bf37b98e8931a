/*
 * Wraps one contract value as a DeviceElementProperty, used as a formatting argument or as a
 * timestamp's millisecond input.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCompositionInput
    {
        public DeviceElementCompositionInput(DeviceElementCompositionInputContract contract)
        {
            Value = new DeviceElementProperty(contract.Value);
        }

        public DeviceElementProperty Value { get; }
    }
}
