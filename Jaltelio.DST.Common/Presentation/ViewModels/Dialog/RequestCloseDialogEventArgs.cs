using System;

namespace Jaltelio.DST.Presentation.ViewModels.Dialog
{
    /// <summary>
    /// Represents a request to close a dialog; with the given result.
    /// </summary>
    public class RequestCloseDialogEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestCloseDialogEventArgs"/> class.
        /// </summary>
        /// <param name="result">Result.</param>
        public RequestCloseDialogEventArgs(bool result)
        {
            // Result is only assigned here; the private setter keeps handlers receiving these args
            // from changing it.
            Result = result;
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        public bool Result { get; private set; }
    }
}
