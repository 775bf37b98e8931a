/*
 * Exception that carries why a firmware import failed, plus extra messages that default to an
 * empty array rather than null.
 */
using System;

namespace Jaltelio.DST.Framework.Firmware
{
    public class FirmwareImportFailedException : Exception
    {
        public string[] Messages { get; set; } = Array.Empty<string>();

        public FirmwareImportFailedException(FirmwareImportFailure failure)
        {
            Failure = failure;
        }

        public FirmwareImportFailure Failure { get; }
    }
}
