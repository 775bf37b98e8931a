/*
 * Exception carrying a DriveSupport error code, whose message shows the code's name, its hex value
 * and readable text from OptibusErrorHelper.
 */
using System;

namespace Jaltelio.DST.Services.Domain.Firmware.Optibus {
    public class OptibusConnectionException : Exception {
        public OptibusConnectionException(DriveSupport.DriveSupport.ErrCodeIndex errCode)
            : base($"An Optibus error occured: '{errCode}' (0x{((int) errCode).ToHexString(2)}): {OptibusErrorHelper.GetMessageForErrorCode(errCode)}") {
            ErrCode = errCode;
        }

        /// <summary>
        /// Returns silently on ERR_OK, so it can follow every library call.
        /// </summary>
        public static void ThrowOnError(DriveSupport.DriveSupport.ErrCodeIndex errCode) {
            if (errCode != DriveSupport.DriveSupport.ErrCodeIndex.ERR_OK)
                throw new OptibusConnectionException(errCode);
        }

        public DriveSupport.DriveSupport.ErrCodeIndex ErrCode { get; }

        /// <summary>
        /// Looked up again on each read from the stored code.
        /// </summary>
        public string OptibusErrorMessage => OptibusErrorHelper.GetMessageForErrorCode(ErrCode);
    }
}
