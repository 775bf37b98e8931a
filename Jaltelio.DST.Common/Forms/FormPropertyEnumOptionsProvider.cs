/*
 * Options provider that lists every value of TEnum as a selectable option. Each option is
 * captioned with the value's ToString unless GetCaption is overridden.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Forms
{
	public class FormPropertyEnumOptionsProvider<TContext, TEnum>
		: FormPropertyOptionsProviderBase<TContext, object>
	{
		/// <summary>
		/// The options are materialized into an array, so GetCaption runs once per value on each
		/// call.
		/// </summary>
		protected override IEnumerable<object> GetOptions() => EnumHelper.GetValues<TEnum>()
			.Select(e => new SelectableOption<TEnum>(GetCaption(e), e))
			.ToArray();

		protected virtual string GetCaption(TEnum value) => value!.ToString()!;
	}
}
