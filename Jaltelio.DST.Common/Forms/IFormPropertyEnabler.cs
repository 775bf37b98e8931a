/*
 * Form property behavior that exposes an enabled state, with IsEnabledChanged raised when that
 * state changes.
 */
using System;

namespace Jaltelio.DST.Forms
{
	public interface IFormPropertyEnabler : IFormPropertyBehavior
	{
		#region properties

		bool IsEnabled { get; }

		#endregion properties

		#region events

		event EventHandler IsEnabledChanged;

		#endregion events
	}
}
