/*
 * Describes one branch of a lookup property: an optional lower and upper bound, each a
 * DeviceElementProperty with its own inclusiveness flag, and the output property used for that
 * branch. Bounds and output stay null when the contract omits them, and DeviceElementProperty's
 * walks skip those null parts.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementPropertyLookupCase
    {
        public DeviceElementPropertyLookupCase(DeviceElementPropertyLookupCaseContract contract)
        {
            if (contract.Min != null)
            {
                Min = new DeviceElementProperty(contract.Min);
            }

            if (contract.Max != null)
            {
                Max = new DeviceElementProperty(contract.Max);
            }

            IsMinInclusive = contract.IsMinInclusive;
            IsMaxInclusive = contract.IsMaxInclusive;

            if (contract.Output != null)
            {
                Output = new DeviceElementProperty(contract.Output);
            }
        }

        public DeviceElementProperty Min { get; }
        public DeviceElementProperty Max { get; }
        public bool IsMinInclusive { get; }
        public bool IsMaxInclusive { get; }
        public DeviceElementProperty Output { get; }
    }
}
