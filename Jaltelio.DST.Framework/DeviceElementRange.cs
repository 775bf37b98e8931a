/*
 * Wraps a contract's optional min and max bounds as device element property definitions.
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Framework.Contracts;
    
    public class DeviceElementRange
    {
        /// <summary>
        /// A bound that is absent from the contract leaves the matching property null.
        /// </summary>
        internal DeviceElementRange(DeviceElementRangeContract contract)
        {
            if (contract.Min != null)
            {
                this.Min = new DeviceElementProperty(contract.Min);
            }

            if (contract.Max != null)
            {
                this.Max = new DeviceElementProperty(contract.Max);
            }
        }

        public DeviceElementProperty Min { get; }
        public DeviceElementProperty Max { get; }
    }
}
