/*
 * Contract for a factory with a type id, creating an untyped object from an optional parameter
 * that defaults to null.
 */
namespace Jaltelio.DST.FactoryModel
{
	public interface IFactory
	{
		#region properties

		string TypeId { get; }

		#endregion properties

		#region methods

		object CreateObject(object param = null);

		#endregion methods
	}
}
