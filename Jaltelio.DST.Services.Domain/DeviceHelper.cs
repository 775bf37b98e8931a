namespace Jaltelio.DST.Services.Domain
{
using System;

/// <summary> device helper.</summary>
public static class DeviceHelper
{
    /// <summary> determines if the device is recommended to update or not.</summary>
    ///
    /// <returns> true if device firmware update recommended, false if not.</returns>
    public static bool IsDeviceFirmwareUpdateRecommended(string productVersion, bool isAdapter)
    {
        // We intentionally choose not to update firmware on regular IO Ethernet
        if (!isAdapter)
        {
            return false;
        }

        if (productVersion.Equals("1.0.4"))
        {
            return false;
        }

        return true;
    }

    /// <summary> Query if <paramref name="productNumber"/> is product number mapped to
    /// hardware version.</summary>
    ///
    /// <param name="productNumber"> product number.</param>
    /// <param name="hwVersion">     Hardware version.</param>
    ///
    /// <returns> true if product number mapped to hardware version, false if not.</returns>
    public static bool IsIoProductNumberMappedToHwVersion(int productNumber, double hwVersion)
    {
        // Exact double comparison, so each product number counts as mapped only with its own
        // listed hardware version.
        if (hwVersion == 1.1 && productNumber == 8208310)
        {
            return true;
        }

        if (hwVersion == 1 && productNumber == 8208300)
        {
            return true;
        }

        return false;
    }
}
}
