/*
 * Exception for a rejected firmware package that carries any number of messages, copied into its
 * own array.
 */
using System;
using System.Linq;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    public class InvalidFirmwarePackageException : Exception
    {
        public InvalidFirmwarePackageException(params string[] messages)
        {
            this.Messages = messages.ToArray();
        }

        public string[] Messages { get; }
    }
}
