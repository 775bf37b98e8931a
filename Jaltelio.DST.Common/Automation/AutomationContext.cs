/*
 * Holds the named commands, properties and pending events that are exposed under one automation
 * path. A context is created and registered by path through AutomationServices.DefineContext, and
 * disposing it removes that registration again. The WithCommand and WithProperty overloads adapt
 * synchronous, asynchronous, parameterless and reflected members to the common AutomationCommand
 * and AutomationProperty shapes, and each returns the context so calls can be chained. Events are
 * queued with EnqueueEvent and taken back out by name pattern with TryDequeueEvent.
 */
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Automation
{
	public class AutomationContext : DisposableBase
	{
		private readonly AutomationServices automationServices;

		/// <summary>
		/// Keyed by command or property name; the command map is accessed under its own lock.
		/// </summary>
		private readonly Dictionary<string, AutomationCommand> commands = new Dictionary<string, AutomationCommand>();
		private readonly Dictionary<string, AutomationProperty> properties = new Dictionary<string, AutomationProperty>();

		/// <summary>
		/// Kept in enqueue order, so dequeuing by pattern returns the oldest matching event first.
		/// </summary>
		private readonly List<AutomationEvent> events = new List<AutomationEvent>();

		internal AutomationContext(AutomationServices automationServices, string path)
		{
			this.automationServices = automationServices;
			this.Path = path;
		}

		public string Path { get; }

		public string[] CommandNames => commands.Keys.OrderBy(n => n).ToArray();
		public string[] PropertyNames => properties.Keys.OrderBy(n => n).ToArray();

		protected override void OnDispose()
		{
			base.OnDispose();

			// Unregisters by path, so the context can no longer be found through
			// AutomationServices.GetContext.
			automationServices.RemoveContext(Path);
		}

		public AutomationContext WithCommand(AutomationCommand command)
		{
			// Dictionary.Add throws ArgumentException when a command with the same name is already
			// registered.
			lock (commands)
				commands.Add(command.Name, command);

			return this;
		}

		public AutomationContext WithCommand<TInput, TOutput>(string name, Func<TInput, Task<TOutput>> execute)
		{
			return WithCommand(new AutomationCommand<TInput, TOutput>(name, execute));
		}

		public AutomationContext WithCommand<TInput>(string name, Func<TInput, Task> execute)
		{
			// Adapts a command that has no result to the input/output form, and the command then
			// yields null.
			return WithCommand<TInput, object>(name, async input =>
			{
				await execute(input);
				return null;
			});
		}

		public AutomationContext WithCommand<TOutput>(string name, Func<Task<TOutput>> execute)
		{
			// The input is ignored, and the result is typed as object so that every command has
			// the same input/output shape.
			return WithCommand<object, object>(name, async _ => await execute());
		}

		public AutomationContext WithCommand<TInput, TOutput>(string name, Func<TInput, TOutput> execute)
		{
			return WithCommand<TInput, TOutput>(name, input => Task.FromResult(execute(input)));
		}

		public AutomationContext WithCommand<TOutput>(string name, Func<TOutput> execute)
		{
			return WithCommand<object, TOutput>(name, _ => execute());
		}

		public AutomationContext WithCommand<TInput>(string name, Action<TInput> execute)
		{
			return WithCommand<TInput>(name, async input => execute(input));
		}

		public AutomationContext WithCommand(string name, Action execute)
		{
			return WithCommand<object>(name, _ => execute());
		}

		public AutomationContext WithCommand(string name, Func<Task> execute)
		{
			// Resolves to the TOutput overload with object, so the command awaits the delegate and
			// then yields null.
			return WithCommand<object>(name, async () =>
			{
				await execute();
				return null;
			});
		}

		public AutomationContext WithCommand(string name, ICommand command)
		{
			return WithCommand<object>(name, command.Execute);
		}

		public AutomationContext WithCommand(ICommand command)
		{
			// A null command is skipped, which leaves the context unchanged.
			if (command == null)
				return this;

			return WithCommand(command.Name, command);
		}

		public AutomationCommand GetCommand(string name)
		{
			lock (commands)
				return commands.GetValueOrDefault(name);
		}

		public AutomationContext WithProperty(AutomationProperty property)
		{
			// A duplicate name is logged first, and then Dictionary.Add throws for the same key.
			if(properties.ContainsKey(property.Name))
				this.LogError($"An automation property with name: \"{property.Name}\" has already been added to context: \"{Path}\".");

			properties.Add(property.Name, property);

			return this;
		}

		public AutomationContext WithProperty<TValue>(string name, Func<Task<TValue>> get)
		{
			return WithProperty(new AutomationProperty<TValue>(name, get, null));
		}

		public AutomationContext WithProperty<TValue>(string name, Func<Task<TValue>> get, Func<TValue, Task> set)
		{
			return WithProperty(new AutomationProperty<TValue>(name, get, set));
		}

		public AutomationContext WithProperty<TValue>(string name, TValue value)
		{
			return WithProperty(new AutomationProperty<TValue>(name, async () => value, null));
		}

		public AutomationContext WithProperty<TValue>(string name, Func<TValue> get)
		{
			// The cast on null is needed because a bare null would be ambiguous between
			// Func<TValue, Task> and Action<TValue>; with it, the read-only get/set overload is
			// chosen.
			return WithProperty(name, async () => get(), (Func<TValue, Task>)null);
		}

		public AutomationContext WithProperty<TValue>(string name, Func<TValue> get, Action<TValue> set)
		{
			return WithProperty(new AutomationProperty<TValue>(name, async () => get(), async input => set(input)));
		}

		public AutomationProperty GetProperty(string name)
		{
			return properties.GetValueOrDefault(name);
		}

		public AutomationContext AsReflected(object obj)
		{
			if (obj == null)
				return this;

			// NonPublic is included, so private members marked with AutomatedAttribute are exposed
			// as well.
			var bindings = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;


			var type = obj.GetType();

			foreach (var property in type.GetProperties(bindings))
			{
				var attribute = property.GetAttribute<AutomatedAttribute>();

				if (attribute == null)
					continue;

				Func<Task<object>> get = null;

				if (property.CanRead)
					get = async () => property.GetValue(obj);

				Func<object, Task> set = null;

				if (property.CanWrite && !attribute.ForceReadOnly)
					set = async value => property.SetValue(obj, value.ToJToken().ToObject(property.PropertyType));

				// Without an explicit attribute name, the member name is converted, for example
				// IsEnabled becomes is-enabled.
				WithProperty(attribute.Name ?? AutomationHelper.AdjustName(property.Name), get, set); 
			}

			foreach (var method in type.GetMethods(bindings))
			{
				if (method.GetAttribute<AutomatedAttribute>() == null)
					continue;

				// Automated methods are invoked with the JToken input as their single argument,
				// and their return value is cast to JToken.
				WithCommand(AutomationHelper.AdjustName(method.Name), (JToken input) => (JToken)method.Invoke(obj, new object[] { input}));
			}

			return this;
		}

		

		public void EnqueueEvent(AutomationEvent @event)
		{
			// When automation is disabled, events are dropped rather than queued, so the list
			// never grows.
			if (!AutomationSettings._.IsEnabled)
				return;

			lock (events)
				events.Add(@event);
		}

		public void EnqueueEvent(string name, object data = null)
		{
            EnqueueEvent(new AutomationEvent(name, data));
		}

		public bool TryDequeueEvent(out AutomationEvent @event, string pattern)
		{
			// A null pattern matches every name, and matching is not anchored, so "click" also
			// matches "double-click".
			var regex = new Regex(pattern ?? ".*");

			lock (events)
			{
				@event = events.FirstOrDefault(e => regex.IsMatch(e.Name));

				if (@event == null)
					return false;

				events.Remove(@event);

				return true;
			}
		}
	}
}
