/*
 * Signals a failed device connection, carrying a failure kind plus optional reasons,
 * identification and adapter details for the caller to report.
 */
namespace Jaltelio.DST.Framework
{
    using System;

    public class DeviceConnectionFailedException : Exception
    {
        public DeviceConnectionFailedException(DeviceConnectionFailure failure)
        {
            this.Failure = failure;
        }

        /// <summary>
        /// Wraps an arbitrary exception by reusing its message and marks the failure as Unknown;
        /// this means innerException must not be null.
        /// </summary>
        public DeviceConnectionFailedException(Exception innerException)
            : base(innerException.Message, innerException)
        {
            this.Failure = DeviceConnectionFailure.Unknown;
        }

        public DeviceConnectionFailure Failure { get; }
        /// <summary>
        /// Starts as an empty array rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public string[] Reasons { get; set; } = new string[0];
        public string SerialNumber { get; set; }
        public string Identification { get; set; }
        public bool IsAdapter { get; set; }
        public IDevice PrimaryDevice { get; set; }
    }
}
