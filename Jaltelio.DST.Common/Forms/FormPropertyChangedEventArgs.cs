/*
 * Event data carrying a form property's value before and after a change; either may be null.
 */
using System;

namespace Jaltelio.DST.Forms
{
	public class FormPropertyChangedEventArgs : EventArgs
	{
		public FormPropertyChangedEventArgs(object? oldValue, object? newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object? OldValue { get; }
		public object? NewValue { get; }
	}
}
