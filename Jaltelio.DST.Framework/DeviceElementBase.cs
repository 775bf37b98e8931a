/*
 * Abstract base for a device element whose traits come from its definition, while derived classes
 * own the stored value and the lookup of other elements by name. The traits are derived in a
 * chain: Scaling and the range bounds resolve definition properties that may reference other
 * elements, DecimalCount falls back to the scaling, ValueType falls back to the options and
 * decimals, and the editor and CLR types follow ValueType. ApplyModifiers converts values with the
 * scaling or inversion, and composed elements read or write their value through other elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Framework
{
    public abstract class DeviceElementBase : DisposableBase
    {
        protected DeviceElementBase(DeviceElementDefinition definition)
        {
            this.Definition = definition;
        }

        #region Events

        public abstract object CurrentValue { get; set; }

        public event EventHandler<DeviceElementValueChangedEventArgs> CurrentValueChanged;

        /// <summary>
        /// Collects the names of the other elements that the scaling, the range bounds and the
        /// composition depend on. Absent sources are dropped, the rest are merged, and duplicates
        /// are removed.
        /// </summary>
        public IEnumerable<string> GetDirectlyReferencedDeviceElementNames()
        {
            return new IEnumerable<string>[]
            {
                Definition.Scaling?.GetReferencedDeviceElementNames(),
                Definition.Range?.Min?.GetReferencedDeviceElementNames(),
                Definition.Range?.Max?.GetReferencedDeviceElementNames(),
                Definition.Composition?.GetReferencedDeviceElementNames()
            }
            .WhereNotNull()
            .SelectMany()
            .Distinct()
            .ToArray();
        }

        #endregion

        #region Public Properties

        public DeviceElementDefinition Definition { get; }

        public string Name => Definition.Name;

        public string Title => Definition.Title;

        public string Information => Definition.Information;

        public string Unit => Definition.Unit;

        public string Category => Definition.Category;

        public object DefaultValue => Definition.DefaultValue;

        public string TrueLabel => Definition.TrueLabel;

        public string FalseLabel => Definition.FalseLabel;

        public bool IsInverted => Definition.IsInverted;

        public bool IsPending { get; set; }

        public bool Signed => Definition.Signed;

        public string ValidationRegex => Definition.ValidationRegex;

        public string ValidationErrorText => Definition.ValidationErrorText;

        public string PlaceholderText => Definition.PlaceholderText;

        public bool ShowIsRequiredText => Definition.ShowIsRequiredText;

        public string FallbackValue => Definition.FallbackValue;

        public DeviceElementAccess? Access => Definition.Access;

        /// <summary>
        /// An explicit type in the definition wins. Otherwise options give Enumeration, zero
        /// decimals give Integer and anything else gives Real, so Boolean and String only come from
        /// the definition.
        /// </summary>
        public DeviceElementValueType ValueType => Definition.ValueType ?? ResolveValueType();

        public DeviceElementEditorType EditorType => Definition.EditorType ?? ResolveEditorType();

        /// <summary>
        /// A scaling that is missing, fails to resolve or is not numeric falls back to 1, which
        /// leaves values unchanged.
        /// </summary>
        public double Scaling => ResolveDeviceElementPropertyAsDouble(Definition.Scaling) ?? 1;

        /// <summary>
        /// Null when the bound is absent, fails to resolve or is not numeric.
        /// </summary>
        public double? MinValue => ResolveDeviceElementPropertyAsDouble(Definition.Range?.Min);

        public double? MaxValue => ResolveDeviceElementPropertyAsDouble(Definition.Range?.Max);

        /// <summary>
        /// An explicit count wins; otherwise the count is taken from the scaling value, which in
        /// turn decides between Integer and Real in ResolveValueType.
        /// </summary>
        public int DecimalCount => Definition.DecimalCount ?? Scaling.DecimalCount();

        public Type ClrType => ResolveClrType();

        public IEnumerable<DeviceElementOption> Options => Definition.Options;

        public bool IsComposed => Definition.Composition != null;

        /// <summary>
        /// Forward, the value is multiplied by Scaling and rounded; in reverse it is multiplied by
        /// the reciprocal without rounding. With a scaling of 0.1, a raw int 123 becomes 12.3
        /// forward, and 12.3 reverse becomes about 123, still as a double. Numeric inputs always
        /// come back as doubles, booleans are negated only when IsInverted, and other types pass
        /// through unchanged.
        /// </summary>
        public object ApplyModifiers(object value, bool reverse = false)
        {
            var roundIfNeedForScalingFunction = new Func<double, double>(v => v);
            var scaling = Scaling;
            if (reverse)
            {
                scaling = 1 / scaling;
            }
            else
            {
                // Rounding to the scaling's decimal places removes tiny binary errors left by
                // multiplying with a fractional scaling. The cap of 10 keeps the digit count
                // inside the range Math.Round accepts.
                roundIfNeedForScalingFunction = v => Math.Round(v, Math.Min(10, scaling.DecimalCount()));
            }

            if (value is double doubleValue)
            {
                value = roundIfNeedForScalingFunction(doubleValue * scaling);
            }
            else if (value is int intValue)
            {
                value = roundIfNeedForScalingFunction(intValue * scaling);
            }
            else if (Signed && value is ushort ushortValue)
            {
                value = roundIfNeedForScalingFunction((short)ushortValue * scaling);
            }
            else if (value is short shortValue)
            {
                value = roundIfNeedForScalingFunction(shortValue * scaling);
            }
            else if (value is ushort ushortValue2)
            {
                value = roundIfNeedForScalingFunction(ushortValue2 * scaling);
            }
            else if (value is long longValue)
            {
                value = roundIfNeedForScalingFunction(longValue * scaling);
            }
            else if (IsInverted && value is bool boolValue)
            {
                value = !boolValue;
            }

            return value;
        }

        public void ResetToDefaultValue()
        {
            // Goes through the derived CurrentValue setter, so whatever that setter does on a
            // change also happens here.
            this.CurrentValue = DefaultValue;
        }

        public override string ToString() => $"{Name} = {CurrentValue ?? "null"}";

        /// <summary>
        /// Composition is used without a null check, so this applies only when IsComposed is true.
        /// </summary>
        protected object GetComposedValue()
        {
            var type = Definition.Composition.Type;
            switch (type)
            {
                case DeviceElementCompositionType.Mapping:
                    // Mappings are tried in order, and the first one whose elements all equal
                    // their mapped values wins. A mapping with no elements matches at once, and
                    // Fallback is returned when none match.
                    foreach (var mapping in Definition.Composition.Mappings)
                    {
                        var isMatch = true;
                        foreach (var element in mapping.Elements)
                        {
                            var elementValue = GetOtherDeviceElementValue(element.Name);
                            // The mapped value is resolved against the current values of the other
                            // elements; a failed resolution yields null for the comparison.
                            var mappedValue = ResolveDeviceElementProperty(element.Value, element.Name);
                            if (!ComparisonHelper.AreEqual(elementValue, mappedValue, false))
                            {
                                isMatch = false;
                                break;
                            }
                        }

                        if (isMatch)
                        {
                            return mapping.Value;
                        }
                    }
                    return Definition.Composition.Fallback;
                case DeviceElementCompositionType.Formatting:
                    // Inputs are resolved in order, so input i fills placeholder {i} of the format
                    // string.
                    var args = Definition.Composition.Formatting.Inputs.Select(i => ResolveDeviceElementProperty(i.Value, Name)).ToArray();
                    return string.Format(Definition.Composition.Formatting.Format, args);
                case DeviceElementCompositionType.Computation:
                    return ResolveDeviceElementProperty(Definition.Composition.Computation.Value, Name);
                case DeviceElementCompositionType.Callback:
                    return Definition.Composition.GetValueCallback();
                case DeviceElementCompositionType.Timestamp:
                    var baseLine = Definition.Composition.Timestamp.BaseLine;
                    var timestampInput = ResolveDeviceElementProperty(Definition.Composition?.Timestamp?.Input?.Value, Name);
                    var millisecondsRaw = default(double);
                    // An input that cannot be converted, or that is exactly zero, gives null.
                    // Otherwise the input counts as milliseconds after the baseline, so 1000 with
                    // the default 1970-01-01 baseline becomes 1970-01-01 00:00:01 in the given
                    // format.
                    if (ConversionHelper.TryConvert(out millisecondsRaw, timestampInput) && millisecondsRaw != default)
                    {
                        var timestamp = baseLine.AddMilliseconds(millisecondsRaw);
                        return timestamp.ToString(Definition.Composition?.Timestamp?.Format);
                    }
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Inverse of the Mapping branch in GetComposedValue. Setting the value of a mapping whose
        /// elements are A=1 and B=2 writes 1 to A and 2 to B through SetOtherDeviceElementValue.
        /// </summary>
        protected void SetComposedValue(object value)
        {
            var type = Definition.Composition.Type;
            switch (type)
            {
                case DeviceElementCompositionType.Mapping:
                    if (value == null)
                    {
                        break;
                    }

                    // Get the first mapping, where its value matches with the given value.
                    var mapping = Definition.Composition.Mappings.FirstOrDefault(m => value.Equals(m.Value));
                    if (mapping == null)
                    {
                        break;
                    }

                    // For a mapping with matching value, set all related device elements accordingly.
                    foreach (var element in mapping.Elements)
                    {
                        // Resolved at write time, so a mapped value that refers to another element
                        // uses that element's current value; a failed resolution writes null.
                        var mappedValue = ResolveDeviceElementProperty(element.Value, element.Name);
                        SetOtherDeviceElementValue(element.Name, mappedValue);
                    }
                    break;
                default:
                    // We cannot determine the value for separately composed device element, so don't modify anything here.
                    break;
            }
            return;
        }

        #endregion

        /// <summary>
        /// The lookup of another element's current value by name, through which every property
        /// resolution here goes.
        /// </summary>
        protected abstract object GetOtherDeviceElementValue(string elementName);

        protected abstract void SetOtherDeviceElementValue(string elementName, object value);

        /// <summary>
        /// Reads CurrentValue at call time as the new value, so it must be called after the change
        /// is stored, with the previous value as its argument. Nothing is raised when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnCurrentValueChanged(object oldValue)
        {
            this.CurrentValueChanged?.Raise(this, new DeviceElementValueChangedEventArgs(oldValue, CurrentValue));
        }

        /// <summary>
        /// Returns null for an absent property and also for one whose resolution throws. In that
        /// case it logs a warning naming the calling member, or the name passed in, so a bad
        /// definition gives null instead of breaking property reads.
        /// </summary>
        private object ResolveDeviceElementProperty(DeviceElementProperty property, [CallerMemberName] string propertyName = null)
        {
            if (property == null)
            {
                return null;
            }
            try
            {
                var resolver = new DeviceElementPropertyResolver(property, GetOtherDeviceElementValue);
                return resolver.GetValue();
            }
            catch (Exception x)
            {
                this.LogWarning($"Failed to resolve device element property for: \"{propertyName}\". Reason: {x.Message}");
                return null;
            }
        }

        /// <summary>
        /// The caller's member name flows through for the warning; from the Scaling getter, for
        /// example, it is "Scaling".
        /// </summary>
        private double? ResolveDeviceElementPropertyAsDouble(DeviceElementProperty property, [CallerMemberName] string propertyName = null)
        {
            var value = ResolveDeviceElementProperty(property, propertyName);
            return value != null && ConversionHelper.TryConvert(out double convertedValue, value) ? convertedValue : (double?)null;
        }

        /// <summary>
        /// Options are checked first, so an element with options is an Enumeration even when it has
        /// decimals.
        /// </summary>
        private DeviceElementValueType ResolveValueType()
        {
            if (Options?.Any() == true)
            {
                return DeviceElementValueType.Enumeration;
            }
            if (DecimalCount == 0)
            {
                return DeviceElementValueType.Integer;
            }
            return DeviceElementValueType.Real;
        }

        private DeviceElementEditorType ResolveEditorType()
        {
            switch (ValueType)
            {
                case DeviceElementValueType.Real:
                    return DeviceElementEditorType.DecimalBox;
                case DeviceElementValueType.Integer:
                    return DeviceElementEditorType.IntegerBox;
                case DeviceElementValueType.Boolean:
                    return DeviceElementEditorType.ToggleSwitch;
                case DeviceElementValueType.String:
                    return DeviceElementEditorType.TextBox;
                case DeviceElementValueType.Enumeration:
                    return DeviceElementEditorType.RadioButtons;
                default:
                    return DeviceElementEditorType.DecimalBox;
            }
        }

        /// <summary>
        /// Enumerations are held as int; unknown types fall back to double.
        /// </summary>
        private Type ResolveClrType()
        {
            switch (ValueType)
            {
                case DeviceElementValueType.Real:
                    return typeof(double);
                case DeviceElementValueType.Integer:
                    return typeof(int);
                case DeviceElementValueType.Boolean:
                    return typeof(bool);
                case DeviceElementValueType.String:
                    return typeof(string);
                case DeviceElementValueType.Enumeration:
                    return typeof(int);
                default:
                    return typeof(double);
            }
        }
    }
}
