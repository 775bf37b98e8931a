/*
 * Loads a named product layout from its contract and builds its container tree. The root container
 * is created through a nested factory and then loads itself recursively against this layout.
 */
namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.FactoryModel.Composition;
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Contracts;
	using Jaltelio.DST.Ioc;
	using Jaltelio.DST.Services.Domain;

	[Export(ComponentLifeStyle.Transient)]
	public class ProductLayout : ModelBase, IProductLayout
	{
		private ProductLayoutContainer rootContainer;

		[Import(throws: true)]
		private readonly ProductLayoutContainerFactory productLayoutContainerFactory;

		public string Name { get; private set; }
		public Product Product { get; private set; }
		public IProductLayoutContainer RootContainer => rootContainer;

		public void Load(ProductLayoutContract contract, Product product)
		{
			ReadFromContract(contract);
			Product = product;
			Name = contract.Name;
			// Product and Name are assigned first because containers read Layout.Name and
			// Product.Meta.Title when logging a missing activity.
			rootContainer = productLayoutContainerFactory.Create();
			rootContainer.Load(contract.Root, this);
		}
		IProduct IProductLayout.Product => Product;

		[Export]
		private class ProductLayoutContainerFactory : CompositionFactory<ProductLayoutContainer>
		{
			public ProductLayoutContainerFactory() : base(null)
			{
			}
		}
	}
}
