/*
 * Contract for asynchronous user-facing dialogs: save, open and folder pickers, message boxes with
 * yes/no, yes/no/cancel, OK and OK/Cancel buttons, password entry, and a host for a dialog view
 * model.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Jaltelio.DST.Presentation.ViewModels.Dialog;

namespace Jaltelio.DST.Presentation.ViewServices
{
	public interface IDialogServices
	{
		#region methods

		/// <summary>
		/// Every picker takes a key string, while the initial directory, extension and file name
		/// are optional and default to null.
		/// </summary>
		Task<string> ShowSaveFileDialogAsync(string filter, string key, string initialDirectoryPath = null, string extension = null, string fileName = null);

		/// <summary>
		/// Returns a sequence, so one return type covers both single and multiple selection;
		/// multiple selection is off by default.
		/// </summary>
		Task<IEnumerable<string>> ShowOpenFileDialogAsync(string filter, string key, bool allowMultipleFiles = false, string initialDirectoryPath = null, string extension = null);

		Task<string> ShowFolderBrowserDialogAsync(string key, string initialDirectoryPath = null);

		Task<bool> ShowYesNoMessageBoxAsync(string title, string message, MessageBoxIcon icon);

		/// <summary>
		/// The nullable bool gives three possible outcomes for the three buttons.
		/// </summary>
		Task<bool?> ShowYesNoCancelMessageBoxAsync(string title, string message, MessageBoxIcon icon);

		Task ShowOkMessageBoxAsync(string title, string message, MessageBoxIcon icon);

		/// <summary>
		/// This overload adds an untyped owner object to the parameters.
		/// </summary>
		Task ShowOkMessageBoxAsync(object owner, string title, string message, MessageBoxIcon icon);

		/// <summary>
		/// The password comes back as a SecureString, not as a plain string.
		/// </summary>
		Task<SecureString> ShowEnterPasswordDialogAsync(string title);

		/// <summary>
		/// A Cancel button is shown by default, and the group box title is optional.
		/// </summary>
		Task<bool> ShowDialogAsync(IDialogViewModel viewModel, string groupBoxTitle = null, bool hasCancelButton = true);

		Task<bool> ShowOkCancelMessageBoxAsync(string title, string message, MessageBoxIcon icon);

		#endregion methods
	}
}
