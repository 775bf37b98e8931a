/*
 * Address or bit selection read from profile JSON; Type says whether SingleValue or RangeValue
 * applies.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    public class ModbusBitsAndAddressContract
    {
        public ModbusBitsAndAddressType Type { get; set; }

        public ushort SingleValue { get; set; }

        public ModbusBitsAndAddressRangeContract RangeValue { get; set; }
    }
}
