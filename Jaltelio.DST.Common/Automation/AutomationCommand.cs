/*
 * Wraps a named asynchronous JSON-in, JSON-out delegate behind ExecuteAsync. The generic subclass
 * adapts a strongly typed delegate: it converts the incoming token with ToObject and turns the
 * result back into a token with ToJToken.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Json;

namespace Jaltelio.DST.Automation
{
	public class AutomationCommand
	{
		private readonly Func<JToken?, Task<JToken?>> execute;

		public AutomationCommand(string name, Func<JToken?, Task<JToken?>> execute)
		{
			Name = name;
			this.execute = execute;
		}

		public string Name { get; }

		public async Task<JToken?> ExecuteAsync(JToken? input)
		{
			return await execute(input);
		}
	}

	public class AutomationCommand<TInput, TOutput> : AutomationCommand
	{
		public AutomationCommand(string name, Func<TInput?, Task<TOutput>> execute) : base(name,
			async input =>
			{
				// A null token passes default(TInput) to the delegate instead of calling ToObject.
				return (await execute(input == null ? default : input.ToObject<TInput>())).ToJToken();
			})
		{ }
	}
}
