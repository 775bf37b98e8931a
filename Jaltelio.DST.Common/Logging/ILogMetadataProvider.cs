/*
 * Supplies metadata as a JSON object for log entries.
 */
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Logging
{
	public interface ILogMetadataProvider
	{
		#region methods

		JObject GetMetadata();

		#endregion methods
	}
}
