/*
 * Outcomes for visiting a node in a view model hierarchy: include or exclude it and continue or
 * break, or abort.
 */
namespace Jaltelio.DST.Presentation.ViewModels.TreeModel
{
	public enum ViewModelHierarchyVisitationClassification
	{
		IncludeAndBreak,
		IncludeAndContinue,
		ExlcudeAndBreak,
		ExcludeAndContinue,
		Abort
	}
}
