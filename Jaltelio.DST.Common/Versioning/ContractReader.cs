/*
 * Reads contract content by converting it to a JSON object and deserializing that into
 * DeserializedContractType. Derived readers can change that type while ContractType stays the type
 * they report.
 */
namespace Jaltelio.DST.Versioning
{
	using System;
	using Newtonsoft.Json.Linq;
	using Jaltelio.DST.Json;
	using Jaltelio.DST.Logging;

	public class ContractReader : IContractReader, ILoggable
	{
		#region Constructors

		public ContractReader( Type contractType, ContractVersion version )
		{
			this.ContractType = contractType;
			this.Version = version;
		}

		#endregion

		#region Public Properties

		public Type ContractType { get; }

		public ContractVersion Version { get; }

		protected virtual Type DeserializedContractType => this.ContractType;

		#endregion

		#region Public Methods

		public Object ReadContract( Object content )
		{
			try
			{
				// Content that does not convert to a JSON object, or that fails to deserialize, is
				// logged and gives null instead of an exception.
				return JsonHelper.Deserialize( JObject.FromObject( content ), this.DeserializedContractType );
			}
			catch ( Exception error )
			{
				this.LogError( error );
			}

			return null;
		}

		#endregion
	}
}
