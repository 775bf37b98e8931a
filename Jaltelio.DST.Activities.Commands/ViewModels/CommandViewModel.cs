/*
 * Turns one command definition into a bindable command that raises a device event. Setup must run
 * first: it copies the contract into fields and schedules UpdateConditionsState at the update
 * interval. UpdateConditionsState checks the connection, then fetches and evaluates the
 * conditions, caches the result and notifies commands only when it changes. CanExecute pairs a
 * live connection check with that cached flag. ExecuteAsync checks again, may ask for confirmation
 * and check once more, then raises the event and refreshes the cached state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Commands;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Scheduling;

namespace Jaltelio.DST.Activities.Commands.ViewModels
{
	[Export]
	public class CommandViewModel : ViewModelBase<IDevice>
	{
		public CommandViewModel()
		{
			ExecuteCommand = Commands.CreateAsyncCommand("execute", ExecuteAsync, CanExecute);
		}

		public ICommand ExecuteCommand { get; }

		[Automated]
		public bool IsEnabled => CanExecute();

		public string Title => Strings.Get(_title);

		public string Tooltip
		{
			get => Strings.Get(_tooltip);
			private set
			{
				_tooltip = value;
				this.OnPropertyChanged(nameof(Tooltip));
			}
		}

		public void Setup(CommandDefinitionContract contract)
		{
			_title = contract.Title;
			_messageBoxTitle = contract.MessageBoxTitle;
			_messageBoxContent = contract.MessageBoxContent;
			_eventName = contract.EventName;
			_updateInterval = contract.UpdateInterval;
			_requiresConnection = contract.RequiresConnection;
			_automationToken = contract.AutomationToken;
			_tooltip = contract.Tooltip;
			_conditions = contract.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();

			NotifyPropertyChanged(nameof(Title));

			// Re-evaluation repeats every _updateInterval in sequential mode, with a disposal
			// check passed alongside.
			_schedulingServices.Schedule(_updateInterval, SchedulationMode.Sequential, UpdateConditionsState, () => IsDisposed);
		}

		protected override async Task<string> GetAutomationContextPathAsync()
		{
			// With token "reset" this yields "command.reset"; with no token it yields null.
			return (_automationToken != null) ? "command." + _automationToken : null;
		}

		/// <summary>
		/// Callers do not await this, so it finishes later. It notifies only on a change: a false
		/// to true switch notifies, and true to true returns early.
		/// </summary>
		internal async void UpdateConditionsState()
		{
			var areSatisfied = await IsExecutableAsync();

			if (areSatisfied == _conditionsAreSatisified)
			{
				// Did not change
				return;
			}

			_conditionsAreSatisified = areSatisfied;

			InvokeOnUIThread(() => Commands.NotifyAll());
		}

		private async Task<bool> EvaluateConditionsAsync()
		{
			if (_conditions.IsEmpty())
			{
				return true;
			}

			var names = _conditions.SelectMany(c => c.GetReferencedDeviceElementNames()).ToArray();

			// Reads only the elements the conditions reference, with a 200 ms timeout, so
			// evaluation sees fresh values.
			await Model.UpdateElementsAsync(names, TimeSpan.FromMilliseconds(200), overrideExclusiveMode: false);

			// An undetermined (null) evaluation counts as not satisfied.
			return Model.EvaluateConditions(_conditions) ?? false;
		}

		private async Task<bool> IsExecutableAsync()
		{
			// Conditions are only read from the device when no connection is required or the
			// connection is up.
			var result = !_requiresConnection || Model.CheckConnectionState(false, false, false);

			if (result)
			{
				result = await EvaluateConditionsAsync();
			}

			return result;
		}

		private async Task ExecuteAsync()
		{
			if (!await EnsureAndWarnIfNotExecutableAsync())
			{
				return;
			}

			if (_messageBoxContent != null)
			{
				var result = await DialogServices.ShowYesNoMessageBoxAsync(Strings.Get(_messageBoxTitle), Strings.Get(_messageBoxContent), MessageBoxIcon.Question);

				if (!result)
				{
					return;
				}

				// The device state can change while the dialog is open, so the check runs again
				// after confirmation.
				if (!await EnsureAndWarnIfNotExecutableAsync())
				{
					return;
				}
			}

			await Model.RaiseEventAsync(_eventName, DeviceEventTarget.Self);

			// Refreshes the button state to match the device after the event.
			UpdateConditionsState();
		}

		private async Task<bool> EnsureAndWarnIfNotExecutableAsync()
		{
			if (await IsExecutableAsync())
			{
				return true;
			}
			
			await DialogServices.ShowOkMessageBoxAsync(Strings.Get("Error"), Strings.Format("The command \"{0}\" is no longer available for execution.", _title), MessageBoxIcon.Error);

			return false;
		}

		private bool CanExecute()
		{
			// CanExecute is synchronous, so it relies on the flag that UpdateConditionsState
			// caches.
			return (!_requiresConnection || Model.CheckConnectionState(false, false, false)) && _conditionsAreSatisified;
		}

		private string _title;
		private string _messageBoxTitle;
		private string _messageBoxContent;
		private string _eventName;
		private bool _conditionsAreSatisified;
		private bool _requiresConnection;
		private TimeSpan _updateInterval;
		private string _automationToken;
		private string _tooltip;
		private DeviceElementCondition[] _conditions;

		[Import(true)]
		private readonly ISchedulingServices _schedulingServices;
	}
}
