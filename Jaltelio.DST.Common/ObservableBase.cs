using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jaltelio.DST
{
	/// <summary>
	/// Base class for disposable objects that notify changes of their properties.
	/// </summary>
	public abstract class ObservableBase :
		DisposableBase,
		INotifyPropertyChanged
	{
		#region Events

		/// <summary>
		/// Occurs when a property value changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Protected Methods

		/// <summary>
		/// Raises <see cref="PropertyChanged"/> for the given property.
		/// </summary>
		protected void NotifyPropertyChanged( [CallerMemberName] string propertyName = null )
		{
			// The ?. reads the event delegate once, so a handler removed on another thread between
			// the check and the call cannot cause a null reference.
			this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		/// <summary>
		/// Raises <see cref="PropertyChanged"/> for the given property.
		/// </summary>
		protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
		{
			this.NotifyPropertyChanged( propertyName );
		}

		/// <summary>
		/// Raises <see cref="PropertyChanged"/> for all properties.
		/// </summary>
		protected void NotifyAllPropertiesChanged()
		{
			// An empty property name tells bindings that every property changed.
			this.NotifyPropertyChanged( string.Empty );
		}

		/// <summary>
		/// Sets the backing field of a property and raises <see cref="PropertyChanged"/> when the value changed.
		/// </summary>
		/// <returns>True if the value changed.</returns>
		protected bool SetPropertyBackingField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
		{
			// The cast selects the two-value overload; a bare null would be ambiguous among the
			// Action overloads.
			return this.SetPropertyBackingField( ref field, value, ( Action<T, T> ) null, propertyName );
		}

		/// <summary>
		/// Sets the backing field of a property, raises <see cref="PropertyChanged"/> and calls <paramref name="onChanged"/> when the value changed.
		/// </summary>
		protected bool SetPropertyBackingField<T>( ref T field, T value, Action onChanged, [CallerMemberName] string propertyName = null )
		{
			// The callback ignores both values; a null onChanged is allowed.
			return this.SetPropertyBackingField( ref field, value, ( oldValue, newValue ) => onChanged?.Invoke(), propertyName );
		}

		/// <summary>
		/// Sets the backing field of a property, raises <see cref="PropertyChanged"/> and calls <paramref name="onChanged"/> with the old value when the value changed.
		/// </summary>
		protected bool SetPropertyBackingField<T>( ref T field, T value, Action<T> onChanged, [CallerMemberName] string propertyName = null )
		{
			return this.SetPropertyBackingField( ref field, value, ( oldValue, newValue ) => onChanged?.Invoke( oldValue ), propertyName );
		}

		/// <summary>
		/// Sets the backing field of a property, raises <see cref="PropertyChanged"/> and calls <paramref name="onChanged"/> with the old and the new value when the value changed.
		/// </summary>
		protected bool SetPropertyBackingField<T>( ref T field, T value, Action<T, T> onChanged, [CallerMemberName] string propertyName = null )
		{
			// Default equality: setting an equal value returns false and raises nothing. For
			// reference types without an Equals override this is identity, so a new but
			// equal-looking object still notifies.
			if ( EqualityComparer<T>.Default.Equals( field, value ) )
				return false;

			var oldValue = field;
			field = value;

			// The field is set before listeners are told, so they read the new value; onChanged
			// runs after PropertyChanged.
			this.NotifyPropertyChanged( propertyName );
			onChanged?.Invoke( oldValue, value );

			return true;
		}

		#endregion
	}
}
