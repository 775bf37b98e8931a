/*
 * Exception carrying a sequence verification's failure message, which is passed unchanged to the
 * base Exception.
 */
using System;

namespace Jaltelio.DST.Framework
{
    public class DeviceSequenceVerificationFailedException : Exception
    {
        public DeviceSequenceVerificationFailedException(string errorMessage)
            : base(errorMessage)
        {
        }
    }
}
