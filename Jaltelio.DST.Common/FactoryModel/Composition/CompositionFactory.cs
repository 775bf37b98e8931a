/*
 * Base for factories that create objects by resolving TObject from an injected Autofac lifetime
 * scope. CreateObject passes Resolve a callback that calls OnSetupObject with the caller's
 * parameter. It then calls OnObjectCreated when the result is non-null. The two-parameter subclass
 * casts the untyped parameter to TParam and forwards it to typed hooks.
 */
using Autofac;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.FactoryModel.Composition
{
	public abstract class CompositionFactory<TObject> : Factory<TObject> where TObject : class
	{
		/// <summary>
		/// The scope is filled by the Import mechanism, so CreateObject works only after this
		/// factory has been composed.
		/// </summary>
		[Import(true)]
		private readonly ILifetimeScope scope = null!;

		protected virtual void OnSetupObject(TObject obj, object? param)
		{	}

		protected virtual void OnObjectCreated(TObject obj, object? param)
		{	}

		protected CompositionFactory(string? typeId = null) : base(typeId)
		{	}

		public override object? CreateObject(object? param = null)
		{
			var result = scope.Resolve<TObject>(o => OnSetupObject(o, param));
			if (result != null) { OnObjectCreated(result, param); }
			return result;
		}
	}

	public abstract class CompositionFactory<TObject, TParam> : CompositionFactory<TObject> where TObject : class
	{
		protected virtual void OnSetupObject(TObject obj, TParam? param) {}

		protected virtual void OnObjectCreated(TObject obj, TParam? param)
		{}

		/// <summary>
		/// A parameter of another type makes this cast throw. FactoryManager.CreateObject catches
		/// that, logs it and returns null.
		/// </summary>
		protected override void OnSetupObject(TObject obj, object? param)
			=> OnSetupObject(obj, (TParam?)param);

		protected override void OnObjectCreated(TObject obj, object? param)
			=> OnObjectCreated(obj, (TParam?)param);
	}
}
