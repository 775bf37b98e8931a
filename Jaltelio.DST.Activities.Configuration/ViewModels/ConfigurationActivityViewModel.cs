/*
 * Shows a form for editing a chosen set of device elements and writing the edits back to the
 * device. Setup turns the pattern strings into anchored regexes, collects the matching elements
 * and the elements they reference, refreshes their values when connected, and wraps each matched
 * element in a form property. Property changes refresh every property and re-evaluate commands.
 * Activation marks the whole set pending and inactivation clears the mark. Submission logs old and
 * new values, writes the edits, reports failed names and closes, while leaving with unsaved edits
 * asks first and discards them on yes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewModels.Forms;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Resources;
using Jaltelio.DST.Settings;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Activities.Configuration.ViewModels
{
	[Export]
	public class ConfigurationActivityViewModel : ActivityViewModel<ConfigurationActivityViewModel.Parameters>, IFormPropertyProvider
	{
		private IDeviceElement[] _configurableElements;
		/// <summary>
		/// Matched elements plus everything they reference. This wider set drives ModifiedElements
		/// and the pending flag, so an edit to a referenced element counts even though it has no
		/// form property of its own.
		/// </summary>
		private IDeviceElement[] _allConfigurableElementsIncludingDependencies;
		private Regex[] _regexps;
		private DeviceElementFormProperty[] _formProperties;

#pragma warning disable 649 // Field is never assigned to and will always have its default value null

		[Import(required: true)]
		private readonly IEventLogServices _eventLogServices;

#pragma warning restore 649

		IEnumerable<IFormProperty> IFormPropertyProvider.GetFormProperties() => _formProperties;

		public ConfigurationActivityViewModel()
		{
			SubmitCommand = Commands.CreateAsyncCommand(
				"submit",
				OnSubmit,
				CanSubmit
			);
		}

		public override bool IsBackgroundPanelEnabled => false;

		public ICommand SubmitCommand { get; }

		/// <summary>
		/// Recomputed on every access, so each caller sees the modification state at that moment.
		/// </summary>
		public IEnumerable<IDeviceElement> ModifiedElements => _allConfigurableElementsIncludingDependencies.Where(e => e.IsModified).ToArray();

		protected override bool ShouldAdjustAutomationFormPropertyName => false;

		protected override async Task OnSetupAsync(Parameters parameters)
		{
			await base.OnSetupAsync(parameters);

			// Anchoring makes each pattern match whole names only. For example, "Temp.*" becomes
			// "^Temp.*$", and "^Temp" becomes "^Temp$". The default ".*" becomes "^.*$" and
			// matches every element.
			_regexps = parameters.DeviceElements
				.Select(e =>
				{
					if (!e.StartsWith("^"))
					{
						e = "^" + e;
					}
					if (!e.EndsWith("$"))
					{
						e += "$";
					}
					return new Regex(e);
				})
				.ToArray();

			// Results follow pattern order, then device element order within each pattern.
			_configurableElements = _regexps
				.SelectMany(regexp => Device.Elements.Where(element => regexp.IsMatch(element.Name)))
				.WhereNotNull()
				.ToArray();

			_allConfigurableElementsIncludingDependencies = _configurableElements
				.Concat(_configurableElements.SelectMany(e => e.GetReferencedDeviceElements(includeThis: true)))
				.Distinct()
				.ToArray();

			// Values are refreshed only in a plain connected state. Resetting edited values
			// afterwards makes the form start from what the device reports.
			if (Device.CheckConnectionState(isExclusiveModeAccepted: false, isConnectingAccepted: false, isDisconnectingAccepted: false))
			{
				await Device.UpdateElementsAsync(_configurableElements.Select(p => p.Name).ToArray(), TimeSpan.Zero);

				Device.ResetEditedValues();
			}

			// Form properties exist only for directly matched elements, not for their references.
			_formProperties = _configurableElements
				.Select(e => new DeviceElementFormProperty(this, e))
				.ToArray();

			foreach (var formProperty in _formProperties)
			{
				formProperty.Changed += HandleFormPropertyChanged;
			}

			NotifyFormPropertyViewModelsChanged();
		}

		protected override async Task OnActivatedAsync()
		{
			await base.OnActivatedAsync();

			foreach (var element in _allConfigurableElementsIncludingDependencies)
			{
				element.IsPending = true;
			}
		}

		protected override async Task OnInactivatedAsync()
		{
			foreach (var element in _allConfigurableElementsIncludingDependencies)
			{
				element.IsPending = false;
			}

			await base.OnInactivatedAsync();
		}

		protected override async Task OnConfigureMenuAsync(IMenuBuilder menuBuilder)
		{
			await base.OnConfigureMenuAsync(menuBuilder);

			if (ApplicationSettings._.IsDeveloperModeEnabled)
			{
				menuBuilder.AddCaption("Developer");
				menuBuilder.AddSelectable("print-modified", ResourceUris.ConsoleImage, "Print modified to console", OnPrintModifiedToConsole);
			}
		}

		protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
		{
			await base.OnSetupAutomationContextAsync(context);

			// Routes to OnSubmit, which checks CanSubmit itself, so the automation command does
			// nothing when submission isn't allowed.
			context.WithCommand("save", async () => await OnSubmit());
		}

		protected override void OnDispose()
		{
			// Handlers are detached before disposal so disposed properties can't call back into
			// this view model.
			foreach (var p in _formProperties.OrEmpty())
			{
				p.Changed -= HandleFormPropertyChanged;
			}
			_formProperties.DisposeMany();

			base.OnDispose();
		}

		protected override async Task<bool> OnTryLeaveAsync()
		{
			if (!await base.OnTryLeaveAsync())
			{
				return false;
			}
			// With no unsaved edits, leaving needs no confirmation.
			if (ModifiedElements.IsEmpty())
			{
				return true;
			}

			if (!await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get("AreYouSureThatYouWantToLeave"), Strings.Get("SomeSettingsHaveChangedButAreNotSavedToTheDevice"), MessageBoxIcon.Question))
			{
				return false;
			}

			// On confirmation the edits are dropped so they don't linger on the device model after
			// the activity closes.
			Device.ResetEditedValues();

			return true;
		}

		private async Task OnSubmit()
		{
			if (CanSubmit())
			{
				ToggleLoadingOverlay(showOverlay: true);

				foreach (var element in _allConfigurableElementsIncludingDependencies)
				{
					element.IsPending = false;
				}

				// The log entry is built before the write, so CurrentValue is still the old device
				// value and EditedValue the new one.
				await _eventLogServices.CreateItemAsync(
					typeId: "configuration",
					captionStringId: "ConfigurionSubmitted",
					timestamp: DateTime.UtcNow,
					comment: null,
					content: new ConfigurationEventLogItemType.Content()
					{
						Elements = ModifiedElements
							.Select(e => new ConfigurationEventLogItemType.Content.Element()
							{
								Name = e.Name,
								OldValue = e.CurrentValue,
								NewValue = e.EditedValue,
							})
							.ToArray(),
					},
					deviceId: Device.Id,
					sessionId: null,
					siteId: Device.SiteId
				);

				var (result, failedElementNames) = await Device.SubmitEditedValuesAsync(overrideExclusiveMode: false);

				// A partial failure only warns with the failed names. The overlay is still hidden
				// and the activity still closes.
				if (failedElementNames.Any())
				{
					var message = Strings.Format("WriteElementFailedMessage", failedElementNames.ToNaturalLanguageString());

					await DialogServices.ShowOkMessageBoxAsync(Strings.Get("WriteElementFailedTitle"), message, MessageBoxIcon.Warning);
				}

				ToggleLoadingOverlay(showOverlay: false);

				RequestClose();
			}
		}

		private void ToggleLoadingOverlay(bool showOverlay)
		{
			// The host's cancel control is hidden while the overlay is shown and restored when it
			// is hidden.
			var mainWindow = this.FindAncestorViewModelOfType<ILoadingIndicatorHost>();
			mainWindow.ShowLoadingIndicator = showOverlay;
			mainWindow.ShowCancel = !showOverlay;
		}

		private bool CanSubmit()
		{
			// All three must hold: a plain connection, at least one modified element, and every
			// form property valid. Validity is checked only for directly matched elements.
			return
				Device.CheckConnectionState(isExclusiveModeAccepted: false, isConnectingAccepted: false, isDisconnectingAccepted: false) &&
				ModifiedElements.Any() &&
				_formProperties.All(formProperty => formProperty.IsValueValid);
		}

		private async Task OnPrintModifiedToConsole()
		{
			foreach (var element in ModifiedElements)
			{
				this.LogDebug($"{element.Name}: {element.CurrentValue} -> {element.EditedValue}");
			}
			await Task.CompletedTask;
		}

		private void HandleFormPropertyChanged(object sender, FormPropertyChangedEventArgs e)
		{
			// Every property's attributes are refreshed, not only the sender's, because one edit
			// can change the attributes of others. NotifyAll re-evaluates CanSubmit so the submit
			// command follows the edit.
			InvokeOnUIThreadAsync(() =>
			{
				foreach (var property in _formProperties)
				{
					property.RefreshAttributes();
				}
				foreach (var formPropertyViewModel in AllFormPropertyViewModels)
				{
					formPropertyViewModel.NotifyChanged();
				}
				Commands.NotifyAll();
			});
		}

		[Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
		private class Definition : ActivityDefinitionBase<ConfigurationActivityViewModel, Parameters>
		{
			public override string Id => "configuration";

			public override string TitleStringId => "Configuration";

			public override string HelpContext => Id;
			public override string HelpContent => $"Activities/{Id}.hlp";
		}

		public class Parameters
		{
			/// <summary>
			/// Each entry is a regex matched against element names. The default selects every
			/// element of the device.
			/// </summary>
			public string[] DeviceElements { get; set; } = new string[] { ".*" };
		}
	}
}
