/*
 * Mutable pair of int bounds with no ordering check, so Min may exceed Max; the second constructor
 * copies another range's bounds.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    internal class ValueRange
    {
        public ValueRange(int min, int max)
        {
            this.Min = min;
            this.Max = max;
        }

        public ValueRange(ValueRange toCopy)
        {
            this.Min = toCopy.Min;
            this.Max = toCopy.Max;
        }

        public int Min { get; set; }

        public int Max { get; set; }
    }
}
