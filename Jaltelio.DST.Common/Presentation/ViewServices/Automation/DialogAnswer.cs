/*
 * Dialog answers, serialized to JSON by their names instead of their numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jaltelio.DST.Presentation.ViewServices.Automation
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum DialogAnswer
	{
		Ok,
		Cancel,
		Yes,
		No
	}
}
