// Stand-in for FTD2XX_NET, FTDI's managed wrapper of the D2XX USB driver. No FTDI device is attached here:
// the device list is empty, which the D2XX API reports as FT_OK with a count of 0.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0
        }

        /// <summary>Builds the list of attached FTDI devices and gives its length.</summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }
    }
}
