/*
 * Event data that carries one firmware package, set once in the constructor.
 */
using System;

namespace Jaltelio.DST.Framework.Firmware
{
    public class FirmwareImportedEventArgs : EventArgs
    {
        public FirmwareImportedEventArgs(IFirmwarePackage firmwarePackage)
        {
            FirmwarePackage = firmwarePackage;
        }

        public IFirmwarePackage FirmwarePackage { get; }
    }
}
