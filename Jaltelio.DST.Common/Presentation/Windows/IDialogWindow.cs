using System;
using System.Windows;
using Jaltelio.DST.Presentation.ViewModels.Dialog;

namespace Jaltelio.DST.Presentation.Windows
{
    /// <summary>
    /// The window that <see cref="WindowBase"/> shows a dialog view model in.
    /// </summary>
    public interface IDialogWindow
    {
        #region methods

        /// <summary>
        /// The owner window becomes the owner of the dialog.
        /// </summary>
        void Initialize(Window owner, IDialogViewModel viewModel, string groupBoxTitle, bool hasCancelButton);

        Boolean? ShowDialog();

        #endregion methods

        #region properties

        /// <summary>
        /// Read after ShowDialog returns; only true counts as accepted.
        /// </summary>
        Boolean? DialogResult { get; }

        #endregion properties
    }
}
