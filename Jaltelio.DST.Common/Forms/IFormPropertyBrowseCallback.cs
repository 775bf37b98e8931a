/*
 * Receives browse notifications that carry an untyped parameter.
 */
namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyBrowseCallback
	{
		#region methods

		void NotifyBrowse(object parameter);

		#endregion methods
	}
}
