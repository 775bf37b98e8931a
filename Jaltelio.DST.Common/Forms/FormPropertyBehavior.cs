/*
 * Base for form-property helpers bound to a context object. Assigning Context moves the
 * PropertyChanged subscription from the old context to the new one. Each change notification is
 * passed to the overridable OnContextPropertyChanged with just the property name. Disposal
 * unsubscribes from the current context. The explicit IFormPropertyBehavior.Context lets untyped
 * callers set the context, casting it to TContext.
 */
using System.ComponentModel;

namespace Jaltelio.DST.Forms
{
	public abstract class FormPropertyBehavior<TContext> : ObservableBase, IFormPropertyBehavior
	{
		/// <summary>
		/// Gets or sets the context (i.e. data object) the class should
		/// work against.
		/// </summary>
		public TContext Context
		{
			get => context;
			// OnContext is passed the previous value, and the Context it reads is the new value;
			// that is how it can unhook one and hook the other.
			set => SetPropertyBackingField(ref context, value, OnContext);
		}

		protected override void OnDispose()
		{
			context.As<INotifyPropertyChanged>(p => p.PropertyChanged -= OnContextPropertyChanged);
			base.OnDispose();
		}

		protected virtual void OnContext(TContext oldContext)
		{
			// Overrides must call this base method to keep the subscription in step with Context.
			oldContext.As<INotifyPropertyChanged>(p => p.PropertyChanged -= OnContextPropertyChanged);
			Context.As<INotifyPropertyChanged>(p => p.PropertyChanged += OnContextPropertyChanged);
		}

		protected virtual void OnContextPropertyChanged(string propertyName)
		{ }

		private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
			=> OnContextPropertyChanged(e.PropertyName);

		object IFormPropertyBehavior.Context
		{
			get => Context;
			// A value of the wrong type throws InvalidCastException, and so does null when
			// TContext is a value type.
			set => Context = (TContext) value;
		}

		// Private Fields
		private TContext context;
	}
}
