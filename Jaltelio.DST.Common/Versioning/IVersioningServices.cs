/*
 * Reads a versioned contract as a given type, and writes an object out as a versioned contract.
 */
namespace Jaltelio.DST.Versioning
{
	public interface IVersioningServices
	{
		#region methods

		object ReadContract(System.Type contractType, VersionedContract versionedContract);

		VersionedContract WriteContract(object contract);

		#endregion methods
	}
}
