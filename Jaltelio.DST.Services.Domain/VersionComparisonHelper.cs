/*
 * Compares two values as dotted numeric versions under a condition operator. Each value is
 * converted to a string and parsed into integer parts, which are then compared part by part.
 */
namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Domain;
	using Jaltelio.DST.Utilities;
	using System;

	public static class VersionComparisonHelper
	{
		public static bool Compare(object leftValue, object rightValue, DeviceElementConditionOperator conditionOperator)
		{
			// Any null, unconvertible or non-numeric input makes every operator return false,
			// NotEqual included, so "1.x" neither equals nor differs from anything.
			if (leftValue == null || rightValue == null ||
				!ConversionHelper.TryConvert(out string left, leftValue) ||
				!ConversionHelper.TryConvert(out string right, rightValue) ||
				ParseVersion(left) == null || ParseVersion(right) == null)
			{
				return false;
			}
			switch (conditionOperator)
			{
				case DeviceElementConditionOperator.Equal:
					return (Compare(left, right) == 0);
				case DeviceElementConditionOperator.NotEqual:
					return (Compare(left, right) != 0);
				case DeviceElementConditionOperator.GreaterThan:
					return (Compare(left, right) > 0);
				case DeviceElementConditionOperator.GreaterThanOrEqual:
					return (Compare(left, right) >= 0);
				case DeviceElementConditionOperator.LessThan:
					return (Compare(left, right) < 0);
				case DeviceElementConditionOperator.LessThanOrequal:
					return (Compare(left, right) <= 0);
				default:
				{
					// Any other operator value throws rather than returning false.
					throw new NotImplementedException($"{nameof(DeviceElementConditionOperator)} {conditionOperator} is not implemented for {nameof(VersionComparisonHelper)}");
				}
			}
		}
		private static int Compare(string leftValue, string rightValue)
		{
			int[] leftParts = ParseVersion(leftValue);
			int[] rightParts = ParseVersion(rightValue);
			// Missing trailing parts count as 0, so "1.2" equals "1.2.0"; "1.10" against "1.9"
			// returns 1 at the second part, since 10 > 9.
			for (int i = 0; i < Math.Max(leftParts.Length, rightParts.Length); ++i)
			{
				int leftPart = ((leftParts.Length <= i) ? 0 : leftParts[i]);
				int rightPart = ((rightParts.Length <= i) ? 0 : rightParts[i]);
				if (leftPart > rightPart)
				{
					return 1;
				}
				if (leftPart < rightPart)
				{
					return -1;
				}
			}
			return 0;
		}
		private static int[] ParseVersion(string version)
		{
			// An empty string or an empty part such as "1..2" fails int.TryParse and gives null.
			string[] texts = version.Split('.');
			int[] parts = new int[texts.Length];
			for (int i = 0; i < texts.Length; ++i)
			{
				if (!int.TryParse(texts[i], out parts[i]))
				{
					return null;
				}
			}
			return parts;
		}
	}
}
