/*
 * Navigation helpers for a view model tree linked by ParentViewModel and ChildViewModels. Lookups
 * either climb parents from the current node or walk children depth-first in pre-order. The
 * descendant search is steered by a classification that decides, per node, whether to include it
 * and whether to descend or stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.TreeModel;

public static class IViewModelExtensions
{
	public static IViewModel GetRootViewModel( this IViewModel self )
	{
		return self.ParentViewModel == null
			       ? self
			       : self.ParentViewModel.GetRootViewModel();
	}

	public static IViewModel FindViewModelForModel( this IViewModel self, object model )
	{
		// Searching from the root finds matches anywhere in the tree, not only below self. The
		// first hit in pre-order wins, and null means no view model holds the model.
		var rootViewModel = self.GetRootViewModel();

		Func<IViewModel, IViewModel> findRecursive = null;
		findRecursive = currentViewModel =>
		{
			if ( currentViewModel.Model == model )
				return currentViewModel;

			foreach ( var child in currentViewModel.ChildViewModels )
			{
				var candidate = findRecursive( child );
				if ( candidate != null )
					return candidate;
			}

			return null;
		};
		return findRecursive( rootViewModel );
	}

	public static IViewModel FindAncestorViewModel( this IViewModel self, Func<IViewModel, bool> condition, bool includeCurrent = false )
	{
		// Self is tested only when includeCurrent is true, but every parent is tested because the
		// recursion passes true. The result is the nearest matching ancestor, or null once the
		// root is passed.
		if ( includeCurrent && condition( self ) )
			return self;

		var parent = self.ParentViewModel;
		return parent == null ? null : FindAncestorViewModel( parent, condition, true );
	}

	public static TViewModel FindAncestorViewModelOfType< TViewModel >( this IViewModel self, bool includeCurrent = false )
		where TViewModel : IViewModel
	{
		var ancestor = self.FindAncestorViewModel( vm => vm is TViewModel, includeCurrent );
		if ( ancestor == null )
			return default;

		return (TViewModel) ancestor;
	}

	/// <summary>
	/// Defaults to not visiting self, unlike the bool overload below, whose default is true.
	/// </summary>
	public static IEnumerable< IViewModel > FindDescendantViewModels( this IViewModel self, Func< IViewModel, ViewModelHierarchyVisitationClassification > classify, bool visitCurrent = false )
	{
		var viewModels = new List< IViewModel >();

		// An abort anywhere discards everything already collected and yields an empty array.
		if ( !FindDescendantViewModels( viewModels, self, classify, visitCurrent ) )
			return Array.Empty< IViewModel >();

		return viewModels;
	}

	public static IEnumerable< IViewModel > FindDescendantViewModels( this IViewModel self, Func< IViewModel, bool > classify, bool visitCurrent = true )
	{
		var viewModels = new List< IViewModel >();

		if ( !FindDescendantViewModels( viewModels, self, vm => classify( vm ) ? ViewModelHierarchyVisitationClassification.IncludeAndContinue : ViewModelHierarchyVisitationClassification.ExcludeAndContinue, visitCurrent ) )
			return Array.Empty< IViewModel >();

		return viewModels;
	}

	public static IEnumerable< TViewModel > FindDescendantViewModelsOfType< TViewModel >( this IViewModel self, bool visitCurrent = true )
		where TViewModel : IViewModel
	{
		return
			self.FindDescendantViewModels( vm => vm is TViewModel, visitCurrent )
				.Cast< TViewModel >()
				.ToArray();
	}

	private static bool FindDescendantViewModels( List< IViewModel > includedViewModels, IViewModel viewModel, Func< IViewModel, ViewModelHierarchyVisitationClassification > classify, bool visitCurrent )
	{
		if ( visitCurrent )
		{
			// Values without a case, such as ExcludeAndContinue, fall through to visiting the
			// children without adding the node. Example: for root R with children A
			// (IncludeAndBreak, with child A1) and B (Abort), A is added, A1 is skipped, then B
			// aborts and the caller returns an empty array.
			switch ( classify( viewModel ) )
			{
				case ViewModelHierarchyVisitationClassification.Abort :
					return false;

				case ViewModelHierarchyVisitationClassification.IncludeAndBreak :
					includedViewModels.Add( viewModel );
					return true;

				case ViewModelHierarchyVisitationClassification.IncludeAndContinue :
					includedViewModels.Add( viewModel );
					break;

				case ViewModelHierarchyVisitationClassification.ExlcudeAndBreak :
					return true;
			}
		}

		// Children are always classified, since visitCurrent only affects the node the public call
		// starts from.
		foreach ( var child in viewModel.ChildViewModels )
		{
			if ( !FindDescendantViewModels( includedViewModels, child, classify, true ) )
				return false;
		}

		return true;
	}
}
