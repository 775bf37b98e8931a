namespace Jaltelio.DST.Services.Domain
{
	using System.Collections.Generic;
	using System.Linq;
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Services.Domain;

	public static class ProductHelper {
		public static List<IProductVersion> GetVersionNamesByPriorityOrder(IEnumerable<string> versionNames)
		{
			return (
				from a in (
						from version in versionNames
						select new
						{
							version,
							newProductVersion = new ProductVersion(version)
						}
					)
					orderby a.newProductVersion.Number == 0 ? "" : string.Join(".", a.version.Split('.').Select(p => p.PadLeft(9, '0'))) descending
					select a.newProductVersion
			).Cast<IProductVersion>().ToList();
		}
	}
}
