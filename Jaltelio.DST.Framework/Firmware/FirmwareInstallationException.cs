/*
 * Exception for firmware installation failures that carries only a message.
 */
using System;

namespace Jaltelio.DST.Framework.Firmware
{
    public class FirmwareInstallationException : Exception
    {
        public FirmwareInstallationException(string message) : base(message)
        {
        }
    }
}
