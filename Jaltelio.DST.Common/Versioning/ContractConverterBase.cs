/*
 * Typed base for contract converters: ContractType reports the reference contract and Version is
 * derived from TContract. The untyped interface call casts its argument to TContract, which throws
 * for any other non-null object, before reaching the abstract ConvertContract.
 */
namespace Jaltelio.DST.Versioning
{
	using System;

	public abstract class ContractConverterBase< TReferenceContract, TContract > : IContractConverter
	{
		#region Public Methods

		public Type ContractType => typeof(TReferenceContract);

		public ContractVersion Version => ContractVersion.FromType< TContract >();

		public abstract Object ConvertContract( TContract contract );

		Object IContractConverter.ConvertContract( Object contract )
		{
			return this.ConvertContract( (TContract)contract );
		}

		#endregion
	}
}
