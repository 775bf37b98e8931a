/*
 * Lets a control be told, by name, that one of its properties changed.
 */
namespace Jaltelio.DST.Presentation.Controls
{
	public interface INotifyPropertyChangedControl
	{
		#region methods

		void NotifyPropertyChanged(string propertyName);

		#endregion methods
	}
}
