/*
 * Declares what a form editor can bind to for one form property: its value, caption, state flags,
 * numeric range, boolean labels, help, validations, and browse and set-value commands. Value,
 * IsVisible and HelpInfo are writable. ValueChanged signals value changes, and NotifyChanged asks
 * for a full refresh.
 */
using System;
using System.Collections.Generic;

using Jaltelio.DST.Help;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Utilities;
using Jaltelio.DST.Commands;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    public interface IFormPropertyViewModel : IViewModel<IFormProperty>
    {
        event EventHandler ValueChanged;

        Uri DescriptionImageUri { get; }

        Object Value { get; set; }

        String Name { get; }
        String Caption { get; }

        ICommand BrowseCommand { get; }
        ICommand LoadHelpCommand { get; }
        ICommand SetValueCommand { get; }

        Boolean IsReadOnly { get; }
        Boolean IsEnabled { get; }
        Boolean IsValueValid { get; }
        Boolean HasErrors { get; }
        Boolean HasWarnings { get; }
        Boolean HasHelp { get; }

        /// <summary>
        /// These are boxed so Int32 and Double properties share the same members;
        /// FormPropertyViewModelBase returns Int32 or Double defaults.
        /// </summary>
        Object MinValue { get; }
        Object MaxValue { get; }
        Object Increment { get; }

        String Formatting { get; }

        String TrueLabel { get; }
        String FalseLabel { get; }

        String PlaceholderText { get; }
        String ValidationErrorText { get; }
        String FallbackValue { get; }

        Boolean IsVisible { get; set; }
        Boolean IsSelectionRequestEnabled { get; }

        HelpInfo HelpInfo { get; set; }

        IEnumerable<FormPropertyValidation> Validations { get; }
        IEnumerable<FormPropertyValidation> ErrorValidations { get; }
        IEnumerable<FormPropertyValidation> WarningValidations { get; }

        String BrowsingKey { get; }
        String BrowsingFilter { get; }

        /// <summary>
        /// FormPropertyViewModelBase implements this by refreshing every property and raising
        /// ValueChanged.
        /// </summary>
        void NotifyChanged();
    }
}
