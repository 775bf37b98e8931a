namespace Jaltelio.DST.Presentation.ViewModels
{
	/// <summary>
	/// A view model (the application's main window) that shows the application-wide loading indicator
	/// on behalf of the view models below it.
	/// </summary>
	public interface ILoadingIndicatorHost : IViewModel
	{
		#region properties

		/// <summary>
		/// Settable so the view models below can switch the shared indicator and its cancel option.
		/// </summary>
		bool ShowLoadingIndicator { get; set; }
		bool ShowCancel { get; set; }

		#endregion properties
	}
}
