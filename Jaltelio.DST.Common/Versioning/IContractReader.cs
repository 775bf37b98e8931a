/*
 * Reads untyped content into a contract object for one contract type and one contract version.
 */
namespace Jaltelio.DST.Versioning
{
	public interface IContractReader
	{
		#region properties

		System.Type ContractType { get; }
		ContractVersion Version { get; }

		#endregion properties

		#region methods

		object ReadContract(object content);

		#endregion methods
	}
}
