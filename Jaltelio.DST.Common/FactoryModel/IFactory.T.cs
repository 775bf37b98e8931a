/*
 * A factory of TObject; its covariance lets it serve as a factory of a base type.
 */
namespace Jaltelio.DST.FactoryModel
{
	public interface IFactory<out TObject> : IFactory
	{
		#region methods

		TObject Create();

		#endregion methods
	}
}
