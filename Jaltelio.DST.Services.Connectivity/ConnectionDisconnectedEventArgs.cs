/*
 * Carries why a connection closed and an optional error message; instances can be created only
 * inside this assembly.
 */
using System;
using Jaltelio.DST.Framework;

namespace Jaltelio.DST.Services.Connectivity
{
    public class ConnectionDisconnectedEventArgs : EventArgs
    {
        internal ConnectionDisconnectedEventArgs(DeviceDisconnectionReason reason, string errorMessage)
        {
            Reason = reason;
            ErrorMessage = errorMessage;
        }
        public DeviceDisconnectionReason Reason { get; }

        public string ErrorMessage { get; }
    }
}
