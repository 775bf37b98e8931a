/*
 * Carries the settings for one command button, which CommandViewModel.Setup copies into its own
 * fields; UpdateInterval defaults to one second when not set.
 */
using System;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Activities.Commands.ViewModels
{
	public class CommandDefinitionContract
	{
		public string Title { get; set; }
		public string MessageBoxTitle { get; set; }
		public string MessageBoxContent { get; set; }
		public string EventName { get; set; }
		public bool RequiresConnection { get; set; }
		public string AutomationToken { get; set; }
		public string Tooltip { get; set; }
		public TimeSpan UpdateInterval { get; set; } = TimeSpan.FromSeconds(1);
		/// <summary>
		/// When empty, every condition check in CommandViewModel passes.
		/// </summary>
		public DeviceElementConditionContract[] Conditions { get; set; }
	}
}
