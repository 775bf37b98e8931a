namespace Jaltelio.DST.Studio.Framework.Presentation.ViewModels.TreeModel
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
