namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Domain;
	using Jaltelio.DST.Utilities;
	using System;

	public static class VersionComparisonHelper
	{
		public static bool Compare(object leftValue, object rightValue, DeviceElementConditionOperator deco)
		{
			if (leftValue == null || rightValue == null ||
				!ConversionHelper.TryConvert(out string left, leftValue) ||
				!ConversionHelper.TryConvert(out string right, rightValue) ||
				ParseVersion(left) == null || ParseVersion(right) == null)
			{
				return false;
			}
			switch (deco)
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
					throw new NotImplementedException($"{nameof(DeviceElementConditionOperator)} {deco} is not implemented for {nameof(VersionComparisonHelper)}");
				}
			}
		}
		private static int Compare(string leftValue, string rightValue)
		{
			int[] pl = ParseVersion(leftValue);
			int[] pr = ParseVersion(rightValue);
			for (int i = 0; i < Math.Max(pl.Length, pr.Length); ++i)
			{
				int nl = ((pl.Length <= i) ? 0 : pl[i]);
				int nr = ((pr.Length <= i) ? 0 : pr[i]);
				if (nl > nr)
				{
					return 1;
				}
				if (nl < nr)
				{
					return -1;
				}
			}
			return 0;
		}
		private static int[] ParseVersion(string version)
		{
			string[] co = version.Split('.');
			int[] vv = new int[co.Length];
			for (int i = 0; i < co.Length; ++i)
			{
				if (!int.TryParse(co[i], out vv[i]))
				{
					return null;
				}
			}
			return vv;
		}
	}
}
