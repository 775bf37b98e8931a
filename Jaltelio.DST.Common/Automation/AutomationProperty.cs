/*
 * Wraps optional async get and set delegates behind a JSON-token interface, so callers read and
 * write values as JToken regardless of the underlying type.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Json;

namespace Jaltelio.DST.Automation
{
	public class AutomationProperty
	{
		private Func<Task<JToken>> get;
		private Func<JToken, Task> set;

		public AutomationProperty(string name, Func<Task<JToken>> get, Func<JToken, Task> set)
		{
			Name = name;
			this.get = get;
			this.set = set;
		}

		public string Name { get; }
		public bool CanGet => get != null;
		public bool CanSet => set != null;

		public Task<JToken> Get()
		{
			// With no getter this returns null instead of a task, so CanGet should be checked
			// first.
			return get?.Invoke();
		}

		public Task Set(JToken value)
		{
			return set?.Invoke(value);
		}
	}

	public class AutomationProperty<TValue> : AutomationProperty
	{
		/// <summary>
		/// The typed delegates are converted to and from JToken here, and a null delegate stays
		/// null so that CanGet and CanSet reflect it.
		/// </summary>
		public AutomationProperty(string name, Func<Task<TValue>> get, Func<TValue, Task> set)
			: base(name,
				  get == null ? (Func<Task<JToken>>)null : async () => (await get()).ToJToken(),
				  set == null ? (Func<JToken, Task>)null : async t => await set(t.ToObject<TValue>()))
		{
		}
	}
}
