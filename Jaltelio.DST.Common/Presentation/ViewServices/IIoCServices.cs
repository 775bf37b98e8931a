/*
 * Exposes an Autofac lifetime scope for resolving components.
 */
using Autofac;

namespace Jaltelio.DST.Presentation.ViewServices
{
	public interface IIoCServices
	{
		#region properties

		ILifetimeScope Scope { get; }

		#endregion properties
	}
}
