/*
 * Static description of a form property: captions, usage, range, browse, help and validation text.
 * Validator, Options and Enabler are System.Type values, not behavior instances.
 */
using System;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyDescriptor
	{
		#region properties

		string Id { get; }
		string CaptionStringId { get; }
		string Caption { get; }
		string Category { get; }
		string Description { get; }
		string Unit { get; }
		bool ShowIsRequiredText { get; }
		bool IsValidatable { get; }

		FormPropertyUsage Usage { get; }
		object MinValue { get; }
		object MaxValue { get; }
		object Increment { get; }

		object BrowseParameter { get; }

		string RadioGroup { get; }

		Type Validator { get; }
		/// <summary>
		/// Unlike IFormProperty.Options, which is a sequence of objects, this holds a Type.
		/// </summary>
		Type Options { get; }
		Type Enabler { get; }

		string BrowsingKey { get; }
		string BrowsingFilter { get; }
		string ValidationRegex { get; }
		string ValidationErrorText { get; }

		string TrueLabel { get; }
		string FalseLabel { get; }
		string HelpContext { get; }
		string HelpContent { get; }

		bool IsSelectionRequestEnabled { get; }
		string PlaceholderText { get; }

		#endregion properties
	}
}
