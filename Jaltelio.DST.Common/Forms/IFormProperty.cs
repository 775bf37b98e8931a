/*
 * Describes one editable form property as the UI binds it: its identity, its caption and help
 * texts, and its value with range, increment and formatting hints. It also carries options,
 * enabled and read-only state, and validation state. Value and AutomationValue, a Newtonsoft JSON
 * token, are the only settable members. The Changed event reports changes, while Initialize,
 * Update, Browse and NotifyOptionsChanged let the owner drive the property.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Forms
{
	public interface IFormProperty
	{
		#region properties

		string Id { get; }
		Type Type { get; }
		string Name { get; }
		string CaptionStringId { get; }
		object Context { get; }
		string Caption { get; }
		string Description { get; }
		string Unit { get; }
		bool ShowIsRequiredText { get; }
		FormPropertyUsage Usage { get; } 
		string Category { get; }

		object Value { get; set; }

		/// <summary>
		/// MinValue, MaxValue and Increment are untyped, so callers must cast them to match Type.
		/// </summary>
		object MinValue { get; }
		object MaxValue { get; }
		object Increment { get; }
		string Formatting { get; }
		string RadioGroup { get; }
		object BrowseParameter { get; }
		string BrowsingKey { get; }
		string BrowsingFilter { get; }
		bool HasOptions { get; }
		bool IsEnabled { get; }
		bool IsReadOnly { get; }
		bool IsValueValid { get; }
		string TrueLabel { get; }
		string FalseLabel { get; }
		string HelpContext { get; }
		string HelpContent { get; }
		bool IsSelectionRequestEnabled { get; }
		string PlaceholderText { get; }
		string ValidationErrorText { get; }

		string FallbackValue { get; }
		JToken AutomationValue { get; set; }

		IEnumerable<FormPropertyValidation> Validations { get; }
		IEnumerable<object> Options { get; }

		#endregion properties

		#region events

		event EventHandler<FormPropertyChangedEventArgs> Changed;

		#endregion events

		#region methods

		void Initialize();

		void Update();

		void Browse();

		void NotifyOptionsChanged();

		#endregion methods
	}
}
