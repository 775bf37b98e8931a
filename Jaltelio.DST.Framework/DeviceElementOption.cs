/*
 * Holds one selectable choice of a device element, copying its title and optional integer value
 * from the contract.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementOption
    {
        internal DeviceElementOption(DeviceElementOptionContract contract)
        {
            Title = contract.Title;
            Value = contract.Value;
        }

        public string Title { get; }
        public int? Value { get; }
    }
}
