/*
 * Event data for a device disconnect, carrying the reason for the disconnect and an optional error
 * message; both are fixed at construction.
 */
namespace Jaltelio.DST.Framework
{
    using System;

    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public DeviceDisconnectedEventArgs(DeviceDisconnectionReason reason, string errorMessage)
        {
            this.Reason = reason;
            this.ErrorMessage = errorMessage;
        }

        public DeviceDisconnectionReason Reason { get; }
        public string ErrorMessage { get; }
    }
}
