/*
 * Marks an object that receives a view services provider through a settable property.
 */
namespace Jaltelio.DST.Presentation.ViewServices
{
	public interface IViewServicesTarget
	{
		#region properties

		IViewServicesProvider ViewServicesProvider { get; set; }

		#endregion properties
	}
}
