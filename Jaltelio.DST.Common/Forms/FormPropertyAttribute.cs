/*
 * Attribute placed on a property to describe how it appears in a generated form. It implements
 * IFormPropertyDescriptor, so the attribute itself serves as the descriptor. Only the caption
 * string id and the category are fixed by the constructor; everything else is an optional named
 * argument.
 */
using System;

namespace Jaltelio.DST.Forms
{
	public class FormPropertyAttribute : Attribute, IFormPropertyDescriptor
	{
		/// <summary>
		/// Category defaults to an empty string rather than null.
		/// </summary>
		public FormPropertyAttribute(string captionStringId, string category = "")
		{
			CaptionStringId = captionStringId;
			Category = category;
		}

		public string Id { get; set; }
		public string CaptionStringId { get; }
		public string Category { get; }
		public string Caption { get; set; }
		public string Description { get; set; }
		public string Unit { get; set; }

		public bool ShowIsRequiredText { get; set; }
		public bool IsValidatable { get; set; }
		public FormPropertyUsage Usage { get; set; }

		/// <summary>
		/// Typed as object, so the attribute does not fix the numeric type of the bounds and step.
		/// </summary>
		public object MinValue { get; set; }
		public object MaxValue { get; set; }
		public object Increment { get; set; }

		public string RadioGroup { get; set; }

		public object BrowseParameter { get; set; }

		/// <summary>
		/// These are Type values rather than instances, because attribute arguments can only be
		/// constants, types or arrays of them.
		/// </summary>
		public Type Validator { get; set; }
		public Type Options { get; set; }
		public Type Enabler { get; set; }

		public string BrowsingKey { get; set; }
		public string BrowsingFilter { get; set; }

		public string ValidationRegex { get; set; }
		public string ValidationErrorText { get; set; }

		public string TrueLabel { get; set; }
		public string FalseLabel { get; set; }

		public string HelpContext { get; set; }
		public string HelpContent { get; set; }

		public bool IsSelectionRequestEnabled { get; set; }

		public string PlaceholderText { get; set; }
	}
}
