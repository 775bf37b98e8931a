/*
 * Window contract: a ready state with a Ready event, a cancellable Closing event, Close, and
 * opening a child window for a view model with an optional title string id.
 */
using System;
using System.ComponentModel;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Presentation.ViewServices
{
	public interface IWindowServices
	{
		#region properties

		bool IsReady { get; }

		#endregion properties

		#region events

		event EventHandler Ready;
		event CancelEventHandler Closing;

		#endregion events

		#region methods

		void Close();

		object OpenChildWindow(IViewModel viewModel, string titleStringId = null);

		#endregion methods
	}
}
