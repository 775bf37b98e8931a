/*
 * Raised when a device element property definition cannot be evaluated.
 */
namespace Jaltelio.DST.Framework
{
    using System;

    public class DeviceElementPropertyResolveException : Exception
    {
        public DeviceElementPropertyResolveException(string message)
            : base(message)
        {
        }
    }
}
