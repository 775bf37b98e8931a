/*
 * Turns a contract envelope into an object of the requested contract type. It first picks a reader
 * for the envelope's version, falling back to a generic reader only for the current version. It
 * then runs converters one step at a time until the object has the requested type. Writing goes
 * the other way, stamping the envelope with the version found on the contract's type.
 */
namespace Jaltelio.DST.Versioning
{
	using System;
	using System.Linq;
	using System.Reflection;
	using Newtonsoft.Json.Linq;
	using Jaltelio.DST.Ioc;
	using Jaltelio.DST.Logging;

	/// <summary>
	/// Reads and writes contracts in their versioned envelope. A contract of an older version is read by the
	/// reader of that version and converted step by step to the current contract.
	/// </summary>
	[Export( typeof(IVersioningServices), LifeStyle = ComponentLifeStyle.Singleton )]
	public class VersioningServices : IVersioningServices, ILoggable
	{
		#region Dependencies

		/// <summary>
		/// Both arrays stay null when nothing is exported for them, which is why every lookup goes
		/// through OrEmpty.
		/// </summary>
		[Import( allowDefault: true )]
		private readonly IContractReader[] readers = null;

		[Import( allowDefault: true )]
		private readonly IContractConverter[] converters = null;

		#endregion

		#region Public Methods

		public Object ReadContract( Type contractType, VersionedContract versionedContract )
		{
			var attribute = contractType.GetCustomAttribute< ContractAttribute >();
			var currentVersion = attribute?.Version ?? DefaultVersion;
			// The current version is the attribute's version, or 1.0 without an attribute. An
			// envelope with no version counts as the current one.
			var version = versionedContract.Version ?? currentVersion;

			var reader = this.readers.OrEmpty().FirstOrDefault( r => r.ContractType == contractType && r.Version == version );
			if ( reader == null )
			{
				// The generic reader serves only the current version, and not when the attribute
				// sets AllowDefaultReader to false. With no attribute it is allowed. The
				// comparison is by value, through the overloaded operator.
				if ( version != currentVersion || attribute?.AllowDefaultReader == false )
					throw new NotSupportedException( $"No reader for contract \"{contractType.Name}\" version {version}." );

				reader = new ContractReader( contractType, version );
			}

			var contract = reader.ReadContract( versionedContract.Data ?? new JObject() );

			// Each pass looks up the converter by the version declared on the object's own type.
			// For example, a 1.0 reader that returns a 1.0 contract needs a converter registered
			// for 1.0, and its output is tested again. A null result ends the loop and is returned
			// as is.
			while ( contract != null && !contractType.IsInstanceOfType( contract ) )
			{
				var sourceVersion = ContractVersion.FromType( contract.GetType() );
				var converter = this.converters.OrEmpty().FirstOrDefault( c => c.ContractType == contractType && c.Version == sourceVersion );
				if ( converter == null )
					throw new NotSupportedException( $"No converter for contract \"{contractType.Name}\" from version {sourceVersion}." );

				contract = converter.ConvertContract( contract );
			}

			return contract;
		}

		public VersionedContract WriteContract( Object contract )
		{
			// Type is left unset, so the envelope's "type" property is omitted when written.
			return new VersionedContract
			{
				Version = ContractVersion.FromType( contract.GetType() ) ?? DefaultVersion,
				Data = contract.ToJToken()
			};
		}

		#endregion

		#region Fields

		private static readonly ContractVersion DefaultVersion = new ContractVersion( 1, 0 );

		#endregion
	}
}
