/*
 * Pairs a condition on form properties with the view model type to use for those that match it.
 */
using System;
using Jaltelio.DST.Forms;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
	public interface ICustomFormPropertyViewModelDeclaration
	{
		#region properties

		Func<IFormProperty, bool> Condition { get; }
		Type FormPropertyViewModelType { get; }

		#endregion properties
	}
}
