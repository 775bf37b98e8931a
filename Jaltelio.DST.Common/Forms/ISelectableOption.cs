/*
 * A selectable option with a display caption and an untyped value.
 */
namespace Jaltelio.DST.Forms
{
	public interface ISelectableOption
	{
		#region properties

		string Caption { get; }
		object Value { get; }

		#endregion properties
	}
}
