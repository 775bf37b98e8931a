/*
 * Sets up an activity that creates one CommandViewModel per command definition in its parameters,
 * each bound to the activity's device. The collection is observable, so views can bind to it. On
 * connect and on disconnect it re-evaluates and re-notifies every command. The nested Definition
 * registers the activity under the id "commands".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Activities.Commands.ViewModels
{
	[Export]
	public class CommandsActivityViewModel : ActivityViewModel<CommandsActivityViewModel.Parameters>
	{
		public class Parameters
		{
			public CommandDefinitionContract[] Commands { get; set; }
		}

		public IEnumerable<CommandViewModel> CommandViewModels => _commandViewModels;

		protected override async Task OnSetupAsync(Parameters parameters)
		{
			await base.OnSetupAsync(parameters);

			foreach (var command in parameters.Commands.OrEmpty())
			{
				// Setup runs in the factory callback, so each command's periodic update is
				// scheduled as it is created.
				var commandVm = GetViewModelFactory<CommandViewModel>().CreateViewModel(Device, vm => vm.Setup(command));

				_commandViewModels.Add(commandVm);
			}
		}

		protected override void OnConnected()
		{
			base.OnConnected();

			foreach (var commandVm in _commandViewModels)
			{
				commandVm.UpdateConditionsState();
				// UpdateConditionsState runs unawaited and notifies only when the cached flag
				// changes. This immediate notify refreshes CanExecute's live connection check
				// right away.
				commandVm.Commands.NotifyAll();
			}
		}

		protected override void OnDisconnected()
		{
			foreach (var commandVm in _commandViewModels)
			{
				commandVm.UpdateConditionsState();
				commandVm.Commands.NotifyAll();
			}

			base.OnDisconnected();
		}

		private readonly ObservableCollection<CommandViewModel> _commandViewModels = new ObservableCollection<CommandViewModel>();

		[Export(typeof(IActivityDefinition))]
		private class Definition : ActivityDefinitionBase<CommandsActivityViewModel, Parameters>
		{
			public override string Id => "commands";
			public override string TitleStringId => "Commands";
			public override string HelpContext => Id;
			/// <summary>
			/// For this activity, the path is "Activities/commands.hlp".
			/// </summary>
			public override string HelpContent => @"Activities/" + Id + ".hlp";
		}
	}
}
