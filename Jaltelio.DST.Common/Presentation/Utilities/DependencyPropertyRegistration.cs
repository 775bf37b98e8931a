using System;
using System.Collections.Generic;
using Jaltelio.DST.Presentation.Controls;

namespace Jaltelio.DST.Presentation.Utilities
{
    /// <summary>
    /// Utility class that makes dependency property registrations more convenient and less error-prone.
    /// </summary>
    /// <typeparam name="TValue">Property value type.</typeparam>
    /// <typeparam name="TOwner">Property owner type.</typeparam>
    public class DependencyPropertyRegistration<TValue, TOwner> where TOwner : System.Windows.DependencyObject
    {
        private readonly string name;
        private Action<TOwner, TValue, TValue> onValueChanged;
        private TValue defaultValue;
        private readonly List<string> dependingPropertyNames = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyPropertyRegistration{TValue, TOwner}"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        private DependencyPropertyRegistration(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Creates a new instance with the specified name.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns>Registration.</returns>
        public static DependencyPropertyRegistration<TValue, TOwner> Named(string name)
        {
            return new DependencyPropertyRegistration<TValue, TOwner>(name);
        }

        /// <summary>
        /// Uses the given changed handler.
        /// </summary>
        /// <param name="onValueChanged">Value changed handler.</param>
        /// <returns>This instance.</returns>
        public DependencyPropertyRegistration<TValue, TOwner> UsingChangedHandler(Action<TOwner> onValueChanged)
        {
            // The three-value handler receives the new value before the old one, the reverse of
            // ObservableBase's Action<T, T>.
            return UsingChangedHandler((owner, newValue, oldValue) => onValueChanged?.Invoke(owner));
        }

        /// <summary>
        /// Uses the given changed handler.
        /// </summary>
        /// <param name="onValueChanged">Value changed handler.</param>
        /// <returns>This instance.</returns>
        public DependencyPropertyRegistration<TValue, TOwner> UsingChangedHandler(Action<TOwner, TValue> onValueChanged)
        {
            return UsingChangedHandler((owner, newValue, oldValue) => onValueChanged?.Invoke(owner, newValue));
        }

        /// <summary>
        /// Uses the given changed handler.
        /// </summary>
        /// <param name="onValueChanged">Value changed handler.</param>
        /// <returns>This instance.</returns>
        public DependencyPropertyRegistration<TValue, TOwner> UsingChangedHandler(Action<TOwner, TValue, TValue> onValueChanged)
        {
            this.onValueChanged = onValueChanged;
            return this;
        }

        /// <summary>
        /// Uses the given default value.
        /// </summary>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>This instance.</returns>
        public DependencyPropertyRegistration<TValue, TOwner> UsingDefaultValue(TValue defaultValue)
        {
            this.defaultValue = defaultValue;
            return this;
        }

        /// <summary>
        /// Adds the given depending properties.
        /// </summary>
        /// <param name="propertyNames">Property names.</param>
        /// <returns>This instance.</returns>
        public DependencyPropertyRegistration<TValue, TOwner> WithDependingProperties(params string[] propertyNames)
        {
            // Names are not checked; a name given twice is raised twice.
            dependingPropertyNames.AddRange(propertyNames);
            return this;
        }

        /// <summary>
        /// Perform the registration and returns the dependency property.
        /// </summary>
        /// <returns>Dependency property.</returns>
        public System.Windows.DependencyProperty Register()
        {
            // For a non-nullable value type defaultValue is never null, so such properties always
            // take the metadata branch. Otherwise the plain registration leaves WPF's default for
            // the type.
            if (onValueChanged == null && defaultValue == null && dependingPropertyNames.Count == 0)
                return System.Windows.DependencyProperty.Register(name, typeof(TValue), typeof(TOwner));
            // The callback reads onValueChanged and dependingPropertyNames from this instance when
            // it fires, so calls made after Register still change its behaviour. A reference-type
            // default is one instance shared by all owners.
            return System.Windows.DependencyProperty.Register(name, typeof(TValue), typeof(TOwner), new System.Windows.FrameworkPropertyMetadata(defaultValue, (obj, args) =>
            {
                onValueChanged?.Invoke((TOwner)obj, (TValue)args.NewValue, (TValue)args.OldValue);

                // Dependents are announced after the handler, so they see its effects; owners
                // without INotifyPropertyChangedControl get only the handler.
                if (obj is INotifyPropertyChangedControl control)
                {
                    foreach (var otherPropertyName in dependingPropertyNames)
                        control.NotifyPropertyChanged(otherPropertyName);
                }
            }));
        }
    }
}
