/*
 * Base for models that carry an Id and, once the Id is known, register an automation context under
 * a path built from the type name and Id. Create or ReadFromContract must set the Id before
 * automation is set up, because the path includes it, and disposal releases that context.
 */
namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.Automation;
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Contracts;
	using Jaltelio.DST.Globalization;
	using Jaltelio.DST.Ioc;

	public class ModelBase : ObservableBase, IModel, IAutomationComparisonValueAccessor
	{
		[Import(throws: true)]
		private readonly IAutomationServices automationServices;

		protected override void OnDispose()
		{
			AutomationContext?.Dispose();
			AutomationContext = null;
			base.OnDispose();
		}

		[Automated()]
		public string Id { get; private set; }

		protected AutomationContext AutomationContext { get; private set; }
		/// <summary>
		/// A subclass may return null here to skip automation setup entirely.
		/// </summary>
		protected virtual string AutomationContextPath => $"{AutomationHelper.AdjustName(this.GetType().Name)}.{Id}";

		internal void Create(string id)
		{
			Id = id;
			SetupAutomation();
		}
		protected void ReadFromContract(ModelContract contract)
		{
			Id = contract.Id;
			SetupAutomation();
		}
		protected void WriteToContract(ModelContract contract)
		{
			contract.Id = Id;
		}
		protected virtual void OnSetupAutomationContext() { }

		private void SetupAutomation()
		{
			if (AutomationContextPath == null)
			{
				return;
			}
			// Reflects this object into the context before calling the subclass hook, so overrides
			// can build on the reflected members.
			AutomationContext = automationServices.DefineContext(AutomationContextPath);
			AutomationContext.AsReflected(this);
			OnSetupAutomationContext();
		}

		object IAutomationComparisonValueAccessor.Value => Id;
	}
}
