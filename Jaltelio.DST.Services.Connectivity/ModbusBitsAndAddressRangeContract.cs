/*
 * Min and max bounds used when a Modbus address or bit selection is a range.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    public class ModbusBitsAndAddressRangeContract
    {
        public ushort Min { get; set; }

        public ushort Max { get; set; }
    }
}
