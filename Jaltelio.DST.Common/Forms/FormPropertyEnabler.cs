/*
 * Form-property behavior with an abstract IsEnabled flag. Every context replacement and every
 * context property change raises IsEnabledChanged so listeners re-read the flag. Property changes
 * are also re-raised as this object's own PropertyChanged under the same name.
 */
using System;
using System.ComponentModel;

namespace Jaltelio.DST.Forms
{
	public abstract class FormPropertyEnabler<TContext> : FormPropertyBehavior<TContext>, IFormPropertyEnabler
		where TContext : INotifyPropertyChanged
	{
		public abstract bool IsEnabled { get; }
		public event EventHandler? IsEnabledChanged;
		protected void RaiseIsEnabledChanged() => IsEnabledChanged.Raise(this);

		protected override void OnContext(TContext oldContext)
		{
			// IsEnabledChanged is raised before the base moves the subscription; by then the
			// Context property already returns the new value.
			RaiseIsEnabledChanged();
			base.OnContext(oldContext);
		}

		protected override void OnContextPropertyChanged(string propertyName)
		{
			RaiseIsEnabledChanged();
			OnPropertyChanged(propertyName);
		}
	}
}
