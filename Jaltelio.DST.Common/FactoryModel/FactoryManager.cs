/*
 * Registry of factories keyed by id, used to create objects by type id. RegisterFactory logs and
 * swallows failures. CreateObject does the same and returns null when no factory matches or
 * creation throws. CreateAll calls every factory with no such protection. Subclasses can switch to
 * anonymous registration, where each factory gets a fresh unique id instead of its TypeId. The
 * generic layers cast results to TObject and narrow the parameter type.
 */
using System;
using System.Collections.Generic;
using Jaltelio.DST.Logging;
using System.Linq;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.FactoryModel
{
	public class FactoryManager : ILoggable
	{
		public virtual bool UseAnonymousFactories => false;

		public IEnumerable<IFactory> Factories => factories.Values;

		public void RegisterFactory(IFactory factory)
		{
			try
			{
				var factoryId = GetFactoryId(factory);
				// Dictionary.Add throws on a duplicate id. A second factory with the same TypeId
				// is therefore logged and dropped, and the first one stays registered.
				factories.Add(factoryId, factory);
			}
			catch (Exception exception)
			{
				// The message uses factory?.TypeId so that logging a null factory does not throw
				// again.
				this.LogError(exception, $"Failed to register factory {factory} with factory id: \"{factory?.TypeId}\".");
			}
		}

		public bool UnregisterFactory(string typeId) => factories.Remove(typeId);

		public object? CreateObject(string typeId, object? param = null)
		{
			if (!factories.TryGetValue(typeId, out var factory))
			{
				this.LogWarning($"Failed to find factory for type id \"{typeId}\".");
				return null;
			}
			try
			{
				return factory.CreateObject(param);
			}
			catch (Exception exception)
			{
				this.LogError(exception, $"Failed to create instance of object with type id \"{typeId}\".");
				return null;
			}
		}

		/// <summary>
		/// No per-factory error handling: an exception from any factory aborts the whole call.
		/// </summary>
		public object?[] CreateAll(object? param = null) => factories.Values.Select(f => f.CreateObject(param)).ToArray();
		
		protected virtual string GetFactoryId(IFactory factory)
			=> UseAnonymousFactories ? UniqueIdHelper.NewString() : factory.TypeId;

		private readonly Dictionary<string, IFactory> factories = new Dictionary<string, IFactory>();
	}

	public class FactoryManager<TObject, TParam> : FactoryManager where TObject : class where TParam : class
	{
		public TObject? CreateObject(string typeId, TParam? param = null)
		{
			// Null is rejected here, because Dictionary.TryGetValue would otherwise throw outside
			// the logging path.
			if (typeId == null) { throw new ArgumentNullException(nameof(typeId)); }
			// The cast throws InvalidCastException if the factory returns something that is not a
			// TObject.
			return (TObject?)base.CreateObject(typeId, param);
		}

		public new TObject?[] CreateAll(object? param = null) => base.CreateAll(param).Cast<TObject?>().ToArray();
	}

	public class FactoryManager<TObject> : FactoryManager<TObject, object> where TObject : class
	{
		public new TObject CreateObject(string typeId)
		{
			var obj = CreateObject(typeId, null);
			// A missing factory and a failed creation both yield null, and both become an
			// ArgumentNullException naming typeId.
			if (obj == null) { throw new ArgumentNullException(nameof(typeId)); }
			return obj;
		}
	}
}
