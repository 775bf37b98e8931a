/*
 * Settings source that returns its settings as a JSON object and raises Changed.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Settings
{
	public interface ISettingsSource
	{
		#region events

		event EventHandler Changed;

		#endregion events

		#region methods

		JObject GetSettings();

		#endregion methods
	}
}
