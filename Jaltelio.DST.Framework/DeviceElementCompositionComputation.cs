/*
 * Wraps the contract's value in a DeviceElementProperty, which GetComposedValue resolves to give
 * the composed element's value.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCompositionComputation
    {
        public DeviceElementCompositionComputation(DeviceElementCompositionComputationContract contract)
        {
            Value = new DeviceElementProperty(contract.Value);
        }

        public DeviceElementProperty Value { get; }
    }
}
