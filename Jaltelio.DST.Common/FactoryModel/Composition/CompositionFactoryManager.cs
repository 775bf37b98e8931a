/*
 * Factory manager filled from the container. Every TFactory implementation is imported into an
 * array, and the Initialize method registers each one under the base manager's factory id.
 * Factories re-exposes the registered set cast to TFactory.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.FactoryModel.Composition
{
	public class CompositionFactoryManager<TObject, TFactory> : FactoryManager<TObject> where TObject : class where TFactory : IFactory<TObject>
	{
		[Import(true)]
		private TFactory[] factories = null!;

		/// <summary>
		/// Each read builds a new array from the registered factories, not from the imported array.
		/// </summary>
		public new IEnumerable<TFactory> Factories => base.Factories.Cast<TFactory>().ToArray();

		[Initialize]
		private void RegisterFactories()
		{
			foreach (var factory in factories)
			{
				RegisterFactory(factory);
			}
		}
	}

	public class CompositionFactoryManager<TObject> : CompositionFactoryManager<TObject, IFactory<TObject>> where TObject : class
	{
	}
}
