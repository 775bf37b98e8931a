/*
 * Holds a timestamped, named event whose payload is stored as a JSON token. The parameterless
 * constructor and the public setters let it be built by property assignment.
 */
using System;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Json;

namespace Jaltelio.DST.Automation
{
	public class AutomationEvent
	{
		public AutomationEvent()
		{ }

		public AutomationEvent(DateTime timestamp, string name, object? data = null)
		{
			Timestamp = timestamp;
			Name = name;
			// Data is converted at construction, so later changes to the source object are not
			// reflected in the token.
			Data = data.ToJToken();
		}

		/// <summary>
		/// This overload stamps the event with DateTime.UtcNow, so its timestamps are always in
		/// UTC.
		/// </summary>
		public AutomationEvent(string name, object? data = null) : this(DateTime.UtcNow, name, data)
		{ }

		public DateTime Timestamp { get; set; }
		public string Name { get; set; }
		public JToken? Data { get; set; }
	}
}
