/*
 * Provides the value comparison and the member-name conversion used by automation.
 */
using System;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Json;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Automation
{ 
	public class AutomationHelper
	{
		/// <summary>
		/// A null token matches only a null value. Accessor wrappers are unwrapped, the token is
		/// converted to the value's runtime type, strings are compared ignoring case (token "ABC"
		/// equals "abc"), and any conversion failure returns false.
		/// </summary>
		public static bool CompareValues(JToken automationValue, object value)
		{
			try
			{
				if (automationValue == null)
					return value == null;

				while (value is IAutomationComparisonValueAccessor accessor)
					value = accessor.Value;

				if (value == null)
					return false;

				var automationConvertedValue = automationValue.ToObject(value.GetType());

				if (automationConvertedValue is string)
					return string.Equals(automationConvertedValue as string, (string)value, StringComparison.OrdinalIgnoreCase);

				return automationConvertedValue.Equals(value);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Lower-cases the name and inserts a hyphen where an upper-case letter or a digit run
		/// begins: Get2Value gives get-2-value, while HTTPPort gives httpport because consecutive
		/// capitals are not split.
		/// </summary>
		public static string AdjustName(string name)
		{
			if (name == null)
				return null;

			var result = "";
			char prevChar = ' ';
			var first = true;

			foreach (var c in name)
			{
				if (!first)
				{
					if (char.IsUpper(c) && !char.IsUpper(prevChar))
						result += "-";

					if (char.IsDigit(c) && !char.IsDigit(prevChar))
						result += "-";
				}

				result += char.ToLower(c);

				first = false;
				prevChar = c;
			}

			return result;
		}
	}
}
