/*
 * Base for factories identified by a string TypeId. The generic version takes the id from an
 * explicit argument first, then from a TypeId attribute on TObject, then from the type's full
 * name. Its Create method casts the result of CreateObject.
 */
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.FactoryModel
{
	public abstract class Factory : IFactory, ILoggable
	{
		public abstract object? CreateObject(object? param = null);

		protected Factory(string typeId) => TypeId = typeId;

		public string TypeId { get; }
	}

	public abstract class Factory<TObject> : Factory, IFactory<TObject> where TObject : class
	{
		protected Factory(string? typeId = null) : base(GetTypeId(typeId))
		{ }

		/// <summary>
		/// The cast throws if CreateObject returns another type; a null result comes back as null.
		/// </summary>
		public TObject Create() => (TObject)CreateObject();

		private static string GetTypeId(string? typeId)
		{
			if (typeId != null) { return typeId; }
			typeId = TypeIdHelper.GetFromType<TObject>();
			if (typeId != null) { return typeId; }
			typeId = typeof(TObject).FullName;
			return typeId!;
		}
	}
}
