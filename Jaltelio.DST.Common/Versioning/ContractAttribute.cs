namespace Jaltelio.DST.Versioning
{
	using System;

	/// <summary>
	/// Gives a contract type its current version. ContractVersion.FromType reads it, and
	/// VersioningServices uses that to pick readers and converters.
	/// </summary>
	public class ContractAttribute : Attribute
	{
		#region Constructors

		public ContractAttribute( Int32 major, Int32 minor )
		{
			this.Version = new ContractVersion( major, minor );
		}

		#endregion

		#region Public Methods

		public ContractVersion Version { get; }

		/// <summary>
		/// Gets or sets a value which indicates whether the default contract content deserializer should be used if a dedicated contract deserializer was not found.
		/// </summary>
		public Boolean AllowDefaultReader { get; set; } = true;

		/// <summary>
		/// Gets or sets a value which indicates whether the default contract version converter should be used if a dedicated contract version converter was not found.
		/// </summary>
		public Boolean AllowDefaultConverter { get; set; } = true;

		#endregion
	}
}
