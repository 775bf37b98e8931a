/*
 * Exposes a settable application name and two value stores, one global and one per user.
 */
namespace Jaltelio.DST.AppData
{
	public interface IAppDataServices
	{
		#region properties

		string AppName { get; set; }
		IAppDataCollection Global { get; }
		IAppDataCollection User { get; }

		#endregion properties
	}
}
