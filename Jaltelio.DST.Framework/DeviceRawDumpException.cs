/*
 * Raised when a raw device dump cannot be produced.
 */
namespace Jaltelio.DST.Framework
{
    using System;

    public class DeviceRawDumpException : Exception
    {
        public DeviceRawDumpException(string message)
            : base(message)
        {
        }
    }
}
