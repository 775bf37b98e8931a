/*
 * Catalog that exposes its component definitions as an enumerable sequence.
 */
using Autofac;
using System.Collections.Generic;

namespace Jaltelio.DST.Ioc
{
	public interface IComponentCatalog
	{
		#region properties

		IEnumerable<ComponentDefinition> ComponentDefinitions { get; }

		#endregion properties
	}
}
