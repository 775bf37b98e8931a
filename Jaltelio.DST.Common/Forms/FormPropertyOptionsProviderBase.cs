/*
 * Pairs a caption with a value as a selectable option, and defines the base for behaviors that
 * supply a list of options to a form property. Options compare by value alone, so two options with
 * different captions but equal values are equal and hash alike. The untyped interface method turns
 * a null options result into an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltelio.DST.Forms
{
	public class SelectableOption<TValue> : ISelectableOption
	{
		public SelectableOption(string caption, TValue value)
		{
			Caption = caption;
			Value = value;
		}

		public string Caption { get; }
		public TValue Value { get; }

		object ISelectableOption.Value => Value;

		public override string ToString() => Caption;

		/// <summary>
		/// A null value hashes to 0, matching Equals, where two null values compare as equal.
		/// </summary>
		public override int GetHashCode()
			=> Value?.GetHashCode() ?? 0;

		public override bool Equals(object obj)
			=> obj is SelectableOption<TValue> other && Equals(Value, other.Value);
	}

	public abstract class FormPropertyOptionsProviderBase<TContext, TOption>
		: FormPropertyBehavior<TContext>, IFormPropertyOptionsProvider
	{
		protected abstract IEnumerable<TOption> GetOptions();

		public event EventHandler? OptionsChanged;
		protected void RaiseOptionsChanged() => OptionsChanged.Raise(this);

		IEnumerable<object> IFormPropertyOptionsProvider.GetOptions() => GetOptions().OrEmpty().Cast<object>();
	}

	public abstract class FormPropertyOptionsProviderBase<TContext>
		: FormPropertyOptionsProviderBase<TContext, object>
	{ }
}
