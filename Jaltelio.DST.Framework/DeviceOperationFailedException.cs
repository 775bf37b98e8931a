/*
 * Reports a failed device operation, with a message such as: Unable to perform the "Reset"
 * operation on device: "Pump" (123). Reason: ...
 */
namespace Jaltelio.DST.Framework
{
    using System;

    public class DeviceOperationFailedException : Exception
    {
        public DeviceOperationFailedException(IDeviceOperation operation, string message)
            : base($"Unable to perform the \"{operation.Name}\" operation on device: \"{operation.Device.Name}\" ({operation.Device.SerialNumber}). Reason: {message}")
        {
            this.Operation = operation;
        }

        public IDeviceOperation Operation { get; }
    }
}
