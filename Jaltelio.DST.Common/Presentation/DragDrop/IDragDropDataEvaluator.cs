/*
 * Decides which drag and drop effects apply to the given data object, based on the effects
 * offered.
 */
using System.Windows;

namespace Jaltelio.DST.Presentation.DragDrop
{
	public interface IDragDropDataEvaluator
	{
		#region methods

		DragDropEffects Evaluate(IDataObject data, DragDropEffects effects);

		#endregion methods
	}
}
