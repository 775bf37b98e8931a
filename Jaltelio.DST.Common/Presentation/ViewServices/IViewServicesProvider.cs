/*
 * Resolves a view service of the requested class type.
 */
namespace Jaltelio.DST.Presentation.ViewServices
{
	public interface IViewServicesProvider
	{
		#region methods

		TViewServices GetViewServices<TViewServices>() where TViewServices : class;

		#endregion methods
	}
}
