namespace Jaltelio.DST.Versioning
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// The file envelope of a contract: <c>{ "type": ..., "version": "1.0", "data": { ... } }</c>.
	/// </summary>
	public class VersionedContract
	{
		#region Public Properties

		/// <summary>
		/// Left out of the JSON when null.
		/// </summary>
		[JsonProperty( "type", NullValueHandling = NullValueHandling.Ignore )]
		public string Type { get; set; }

		/// <summary>
		/// May be missing in the file; ReadContract then reads the data as the current version.
		/// </summary>
		[JsonProperty( "version" )]
		public ContractVersion Version { get; set; }

		[JsonProperty( "data" )]
		public JToken Data { get; set; }

		#endregion
	}
}
