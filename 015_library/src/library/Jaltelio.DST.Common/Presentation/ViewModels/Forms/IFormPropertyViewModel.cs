using System;
using System.Collections.Generic;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Forms;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
	public interface IFormPropertyViewModel : IViewModel<IFormProperty>
	{
		#region events

		event EventHandler ValueChanged;

		#endregion events

		#region properties

		string Name { get; }

		object Value { get; set; }

		ICommand BrowseCommand { get; }

		bool IsEnabled { get; }

		bool IsValueValid { get; }

		bool HasErrors { get; }

		bool HasWarnings { get; }

		bool IsVisible { get; set; }

		IEnumerable<FormPropertyValidation> Validations { get; }

		IEnumerable<FormPropertyValidation> ErrorValidations { get; }

		IEnumerable<FormPropertyValidation> WarningValidations { get; }

		#endregion properties

		#region methods

		void NotifyChanged();

		#endregion methods
	}
}
