/*
 * Builds delimited text line by line in a StringBuilder. Add appends cells to the current line,
 * NewLine ends it, and Build returns the text so far. Each non-empty line starts with Indentation
 * empty cells, and Indent returns a scope that undoes its increment when disposed. Separators
 * inside cell text are replaced so they cannot split a cell. Floats, doubles and DateTime values
 * are formatted with the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Csv
{
	public class CsvBuilder
	{
		public string SeparatorReplacement { get; set; } = "";

		public string Separator { get; set; } = ";";

		private readonly StringBuilder builder = new StringBuilder();
		private bool isFirstOnLine = true;

		/// <summary>
		/// With headers, the first line is written at once, so Separator or Indentation set
		/// afterwards do not affect it.
		/// </summary>
		public CsvBuilder(params string[] headers)
		{
			if (headers.Any())
			{
				Add(headers);
				NewLine();
			}
		}

		public bool IncludeMsInTime { get; set; }
		public int Indentation { get; set; }
		public int CellCountOnCurrentLine { get; private set; }

		public CsvBuilder Add(params object[] values)
		{
			// An empty call writes nothing, not even the indentation, and the line keeps its
			// first-cell state.
			if (values.IsEmpty())
			{
				return this;
			}

			// Indent cells are counted, but isFirstOnLine stays true, so no extra separator comes
			// before the first value. For example, Indentation 2 with Add("a") writes ";;a" and
			// leaves CellCountOnCurrentLine at 3.
			if (isFirstOnLine)
			{
				for (int i = 0; i < Indentation; i++)
				{
					builder.Append(Separator);
					CellCountOnCurrentLine++;
				}
			}

			foreach (var value in values)
			{
				if (isFirstOnLine)
				{
					isFirstOnLine = false;
				}
				else
				{
					builder.Append(Separator);
				}
				// A null value becomes an empty cell. The replacement applies to the formatted
				// text: with the default empty replacement, "1;2" becomes "12".
				var result = (FormatValue(value)?.ToString() ?? "").Replace(Separator, SeparatorReplacement);
				builder.Append(result);

				CellCountOnCurrentLine++;
			}
			return this;
		}

		public CsvBuilder AddLine(params object[] values)
		{
			Add(values);
			NewLine();
			return this;
		}

		public CsvBuilder NewLine()
		{
			builder.AppendLine();
			isFirstOnLine = true;
			CellCountOnCurrentLine = 0;
			return this;
		}

		public IDisposable Indent(int levels = 1)
		{
			Indentation += levels;
			// Disposing the scope subtracts exactly the levels this call added.
			return new ScopedAction(() => Indentation -= levels);
		}

		public string Build() => builder.ToString();

		private object FormatValue(object value)
		{
			if (value is float floatValue)
				return floatValue.ToString(CultureInfo.InvariantCulture);

			if (value is double doubleValue)
				return doubleValue.ToString(CultureInfo.InvariantCulture);

			if (value is DateTime dateTimeValue)
			{
				// Day before month, on a 24-hour clock; IncludeMsInTime appends three millisecond
				// digits.
				var format = "dd/MM/yyyy HH:mm:ss";
				if (IncludeMsInTime)
				{
					format += ".fff";
				}
				return dateTimeValue.ToString(format, CultureInfo.InvariantCulture);
			}

			// All other values fall back to their own ToString, which uses the current culture.
			return value;
		}
	}
}
