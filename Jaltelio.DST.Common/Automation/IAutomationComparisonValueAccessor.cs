/*
 * Exposes one untyped value that automation uses for comparisons.
 */
namespace Jaltelio.DST.Automation
{
	public interface IAutomationComparisonValueAccessor
	{
		#region properties

		object Value { get; }

		#endregion properties
	}
}
