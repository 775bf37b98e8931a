/*
 * Turns version names into product versions ordered newest first.
 */
namespace Jaltelio.DST.Services.Domain
{
	using System.Collections.Generic;
	using System.Linq;
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Services.Domain;

	public static class ProductHelper {
		public static List<IProductVersion> GetVersionNamesByPriorityOrder(IEnumerable<string> versionNames)
		{
			// Sorts descending on each dot-part padded to nine digits, so "1.10" (…000000010)
			// precedes "1.9" (…000000009); names whose Number is 0 get an empty key and fall last.
			return (
				from entry in (
						from version in versionNames
						select new
						{
							version,
							productVersion = new ProductVersion(version)
						}
					)
					orderby entry.productVersion.Number == 0 ? "" : string.Join(".", entry.version.Split('.').Select(p => p.PadLeft(9, '0'))) descending
					select entry.productVersion
			).Cast<IProductVersion>().ToList();
		}
	}
}
