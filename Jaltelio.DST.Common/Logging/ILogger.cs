/*
 * Writes a log message at a given level, together with an exception and JSON metadata.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Jaltelio.DST.Logging
{
	public interface ILogger
	{
		#region methods

		void Write(LogLevel level, Exception e, JObject metadata, string message);

		#endregion methods
	}
}
