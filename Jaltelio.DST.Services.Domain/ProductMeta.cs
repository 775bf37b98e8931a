/*
 * Loads a product's descriptive data from its contract: the base Id and automation setup,
 * localized title and description proxies, flags, connection presets and the product's directory.
 */
namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Contracts;
	using Jaltelio.DST.Globalization;
	using Jaltelio.DST.Ioc;
	using System.IO;
	using System.Linq;

	[Export(ComponentLifeStyle.Transient)]
	public class ProductMeta : ModelBase, IProductMeta
	{
		private StringProxy titleProxy, descriptionProxy;

		[Import(throws: true)]
		private readonly ILanguageServices languageServices;

		public string Title => titleProxy;
		public string Description => descriptionProxy;
		public int Significance { get; private set; }
		public bool AllowSerialNumberChange { get; private set; }
		public IConnectionPreset[] ConnectionPresets { get; private set; }
		public DirectoryInfo Directory { get; private set; }

		internal void Load(ProductMetaContract contract, DirectoryInfo directory)
		{
			ReadFromContract(contract);
			// Title and Description are derived from these proxies on each read rather than stored
			// as strings.
			titleProxy = languageServices.CreateProxy(contract.Title);
			descriptionProxy = languageServices.CreateProxy(contract.Description);
			Significance = contract.Significance;
			AllowSerialNumberChange = contract.AllowSerialNumberChange;
			// Each contract entry is wrapped in a new ConnectionPreset, in the same order.
			ConnectionPresets = contract.ConnectionPresets.OrEmpty().Select(c => new Connectivity.ConnectionPreset(c)).ToArray();
			Directory = directory;
		}
	}
}
