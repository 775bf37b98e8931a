/*
 * Drag and drop scope: None, Local or Global.
 */
namespace Jaltelio.DST.Presentation.DragDrop
{
	public enum DragDropMode
	{
		None,
		Local,
		Global
	}
}
