/*
 * Lifestyles a component can have, ranging from transient through singleton and scoped.
 */
namespace Jaltelio.DST.Ioc
{
	public enum ComponentLifeStyle
	{
		Transient,
		Singleton,
		Scope,
		Instance,
		Dependent,
		PerInstance,
		Standard,
		Multiple
	}
}
