/*
 * Reader that reports TReferenceContract as its contract type but deserializes content into
 * TContract, with the version taken from TContract.
 */
namespace Jaltelio.DST.Versioning
{
	using System;

	public abstract class ContractReaderBase< TReferenceContract, TContract > : ContractReader
	{
		#region Constructors

		protected ContractReaderBase()
		: base( typeof(TReferenceContract), ContractVersion.FromType< TContract >() )
		{
		}

		#endregion

		#region Public Properties

		protected override Type DeserializedContractType => typeof(TContract);

		#endregion
	}
}
