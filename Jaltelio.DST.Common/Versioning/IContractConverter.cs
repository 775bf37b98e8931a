/*
 * Converts an untyped contract object for one contract type and one contract version.
 */
namespace Jaltelio.DST.Versioning
{
	public interface IContractConverter
	{
		#region properties

		System.Type ContractType { get; }
		ContractVersion Version { get; }

		#endregion properties

		#region methods

		object ConvertContract(object contract);

		#endregion methods
	}
}
