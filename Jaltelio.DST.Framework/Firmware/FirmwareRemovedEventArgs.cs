/*
 * Event data carrying the removed firmware package, fixed at construction.
 */
using System;

namespace Jaltelio.DST.Framework.Firmware
{
    public class FirmwareRemovedEventArgs : EventArgs
    {
        public FirmwareRemovedEventArgs(IFirmwarePackage firmwarePackage)
        {
            FirmwarePackage = firmwarePackage;
        }

        public IFirmwarePackage FirmwarePackage { get; }
    }
}
