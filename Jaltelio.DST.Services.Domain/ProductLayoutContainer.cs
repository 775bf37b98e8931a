/*
 * Builds one node of a layout tree from a contract: caption, layout settings, an optional activity
 * usage and child containers, each child created by a factory and loaded against the same layout.
 * FindActivityUsage then searches the built tree depth-first. The owning layout must have its Name
 * and Product set before Load, since error logging reads them.
 */
namespace Jaltelio.DST.Services.Domain
{
	using System.Linq;
	using Jaltelio.DST.FactoryModel.Composition;
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Activities;
	using Jaltelio.DST.Framework.Contracts;
	using Jaltelio.DST.Globalization;
	using Jaltelio.DST.Ioc;
	using Jaltelio.DST.Logging;
	using Jaltelio.DST.Services.Domain;

	[Export(LifeStyle = ComponentLifeStyle.Transient)]
	public class ProductLayoutContainer : IProductLayoutContainer, ILoggable
	{
		private ProductLayoutContainer[] productLayoutContainers;
		private StringProxy captionProxy;

		[Import(throws: true)]
		private readonly ILanguageServices languageServices;

		[Import(throws: true)]
		private readonly IActivityServices activityServices;

		[Import(throws: true)]
		private readonly ProductLayoutContainerFactory productLayoutContainerFactory;

		[Import(throws: true)]
		private readonly ActivityUsageFactory activityUsageFactory;

		public string Caption => captionProxy;
		public bool IsPanel { get; private set; }
		public ProductLayoutOrientation Orientation { get; private set; }
		public ProductLayoutFlow Flow { get; private set; }
		public bool IsFlowReversed { get; private set; }
		public ActivityUsage ActivityUsage { get; private set; }
		public string Size { get; private set; }
		public IProductLayoutContainer[] Containers => productLayoutContainers;
		public string Margin { get; private set; }
		public string Padding { get; private set; }
		public double? Spacing { get; private set; }
		public ProductLayout Layout { get; private set; }
		/// <summary>
		/// Depends on Layout, so it is only usable after Load.
		/// </summary>
		public Product Product => Layout.Product;
		public Alert[] EnabledAlerts { get; private set; }

		/// <summary>
		/// Checks this node first, then each child in order, and returns the first match; a missing
		/// definition leaves ActivityUsage null, so such a node never matches a non-null id.
		/// </summary>
		public ActivityUsage FindActivityUsage(string activityId)
		{
			if (ActivityUsage?.ActivityDefinition?.Id == activityId)
			{
				return ActivityUsage;
			}
			foreach (var item in Containers.OrEmpty())
			{
				var usage = item.FindActivityUsage(activityId);
				if (usage != null)
				{
					return usage;
				}
			}
			return null;
		}

		public void Load(ProductLayoutContainerContract contract, ProductLayout layout)
		{
			Layout = layout;
			captionProxy = languageServices.CreateProxy(contract.Caption);
			IsPanel = contract.IsPanel;
			Orientation = contract.Orientation;
			Flow = contract.Flow;
			IsFlowReversed = contract.IsFlowReversed;
			Size = contract.Size;
			Margin = contract.Margin;
			Padding = contract.Padding;
			Spacing = contract.Spacing;
			EnabledAlerts = contract.Alerts;

			// Code reading Size can therefore rely on a non-empty value.
			if (Size.IsNullOrEmpty())
			{
				Size = "*";
			}

			if (contract.Activity != null)
			{
				IActivityDefinition activityDefinition = activityServices.GetActivityDefinition(contract.Activity?.ActivityId);
				// An unknown activity id is logged and the container still loads, with
				// ActivityUsage left null and its children built as usual.
				if (activityDefinition == null)
				{
					this.LogError($@"Unable to find activity: ""{contract.Activity.ActivityId}"" used in layout ""{Layout.Name}"" for product: ""{Product.Meta.Title}"".");
				}
				else
				{
					ActivityUsage = activityUsageFactory.Create();
					ActivityUsage.Load(contract.Activity, activityDefinition);
				}
			}

			// Children get Layout rather than this node, so every node in the tree points to the
			// same layout and product; recursion depth follows the contract's nesting.
			productLayoutContainers = contract.Containers.OrEmpty().Select(c =>
			{
				var container = productLayoutContainerFactory.Create();
				container.Load(c, Layout);
				return container;
			}).ToArray();
		}
		IProductLayout IProductLayoutContainer.Layout => Layout;
		IProduct IProductLayoutContainer.Product => Product;

		[Export]
		private class ProductLayoutContainerFactory : CompositionFactory<ProductLayoutContainer>
		{
			public ProductLayoutContainerFactory() : base(null)
			{
			}
		}
		[Export]
		private class ActivityUsageFactory : CompositionFactory<ActivityUsage>
		{
			public ActivityUsageFactory() : base(null)
			{
			}
		}
	}
}
