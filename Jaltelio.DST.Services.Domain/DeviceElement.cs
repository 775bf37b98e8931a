/*
 * Holds the device value and the user-edited value of one device element and keeps the two in
 * step. CurrentValue is converted to the element's ClrType when set. EditedValue is a pending
 * edit, and IsModified says whether it differs from CurrentValue. ApplyEditedValue copies the edit
 * into CurrentValue, and ResetEditedValue throws it away. Composed elements compute both values
 * through GetComposedValue, so the Notify methods compare that result with the stored fields and
 * raise change events when they differ. The element also buffers timestamped values for collection
 * and finds other elements through its owning Device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Build;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Domain
{
public class DeviceElement : DeviceElementBase, IDeviceElement
{
	/// <summary>
	/// Stored value. For composed elements the getter computes the value instead, and
	/// NotifyCurrentValuePotentiallyChanged copies the computed value back here.
	/// </summary>
	private object currentValue;
	private object editedValue;
	/// <summary>
	/// Earliest and latest timestamps ever passed to RecordCurrentValue. ConsumeRecordedValues does
	/// not reset them.
	/// </summary>
	private DateTime? minRecordedValueTimestamp;
	private DateTime? maxRecordedValueTimestamp;
	private readonly List<DeviceElementRecordedValue> recordedValues = new List<DeviceElementRecordedValue>();
	/// <summary>
	/// Holds the newest consumed values, at most 32, with the oldest dropped first.
	/// </summary>
	private readonly List<DeviceElementRecordedValue> cachedRecordedValues = new List<DeviceElementRecordedValue>();

	internal DeviceElement(Device device, DeviceElementDefinition definition)
		: base(definition)
	{
		Device = device;
		// For plain elements the edit starts out equal to the current value.
		if (!IsComposed)
		{
			EditedValue = CurrentValue;
		}
	}

	public Device Device { get; }

	public DateTime? ModifiedTimestamp { get; private set; }

	public static bool IsVirtualElementName(string elementName)
	{
		// A null name throws, because StartsWith is called on the name itself.
		return elementName.StartsWith("$");
	}

	public object LastReadRawValue { get; set; }

	/// <summary>Meaning of current value is dependent on device type, may for instance be physical or "logical" controlling values communicated to controller embedded in hardware.</summary>
	public override object CurrentValue
	{
		get
		{
			return IsComposed ? GetComposedValue() : currentValue;
		}
		set
		{
			var oldValue = currentValue;
			// A null value is stored as it is. Any other value is converted to ClrType, so type
			// checks such as the double test in GetCurrentValueFormatted see the element's own
			// type.
			currentValue = value == null ? value : ConversionHelper.Convert(value, ClrType);
			// While no edit is pending, the edit follows the device value, so reads from the
			// device do not count as user changes.
			if (!IsModified)
			{
				editedValue = currentValue;
			}

			// The change handler runs even when the new value equals the old one.
			OnCurrentValueChanged(oldValue);
		}
	}

	public string GetCurrentValueFormatted(Func<string, string> translate)
	{
		// An option whose Value equals CurrentValue wins, and its translated title is shown.
		var option = Options?.FirstOrDefault(o => o.Value.Equals(CurrentValue));
		if (option != null)
		{
			return translate(option.Title);
		}

		if (CurrentValue is double currentDouble)
		{
			var decimalCount = Definition.DecimalCount;
			// Without a set decimal count, the count comes from Scaling and is then adjusted. A
			// result above 2, or of 0, becomes 2. For example, 3 gives 2, 0 gives 2, and 1 stays
			// 1.
			if (!decimalCount.HasValue)
			{
				decimalCount = Scaling.DecimalCount();
				if (decimalCount > 2 || decimalCount == 0)
				{
					decimalCount = 2;
				}
			}

			return currentDouble.ToString(decimalCount.Value);
		}

		if (CurrentValue is bool currentBool)
		{
			// Missing labels fall back to "On" and "Off" before they are translated.
			var text = currentBool ? TrueLabel ?? "On" : FalseLabel ?? "Off";
			return translate(text);
		}

		// The definition's default is shown only when it exists and EvaluateConditions returns
		// exactly false. Otherwise the current value's text is shown, or null when the value is
		// null.
		return Definition.DefaultValue != null && Device.EvaluateConditions(Definition.Conditions) == false ? Definition.DefaultValue.ToString() : CurrentValue?.ToString();
	}

	/// <summary>Meaning of edited value is dependent on device type, may for instance be physical or "logical" controlling values communicated to controller embedded in hardware.</summary>
	public object EditedValue
	{
		get
		{
            if (IsComposed)
                return GetComposedValue();

            return editedValue;
		}
		set
		{
			// Setting an equal value does nothing: no warning, no event and no change to
			// IsModified.
			if (editedValue.SafeEquals(value))
			{
				return;
			}

			if (Definition.PopUpMessage is not null)
			{
				// The warning is checked against the value being replaced, not the new value.
				if (Definition.PopUpMessage.TriggerValue.Equals(editedValue))
				{
					this.LogDebug("Displaying messagebox warning for user: " + Definition.PopUpMessage.Text);
					ShowPopUpMessage();
				}
			}

            var oldValue = editedValue;
			if (IsComposed)
			{
				// A composed value is passed on through SetComposedValue, and the field is then
				// read back from the getter, which computes the value again.
				SetComposedValue(value);
				editedValue = EditedValue;
			}
			else
			{
				editedValue = value;
			}

			// IsModified is updated before the event, so handlers see the new state.
			UpdateIsModified();
			OnEditedValueChanged(oldValue);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ShowPopUpMessage()
	{
		MessageBox.Show(Definition.PopUpMessage.Text, Definition.PopUpMessage.Caption,
			MessageBoxButton.OK, MessageBoxImage.Warning);
	}

	public object SnapshottedValue { get; internal set; }

	public bool IsModified { get; private set; }

	/// <summary>
	/// Marks the element as modified without any change of value, and keeps the first modified time
	/// if one is already set.
	/// </summary>
	public void ForceModified()
	{
		IsModified = true;
		ModifiedTimestamp = ModifiedTimestamp ?? DateTime.UtcNow;
	}

	public event EventHandler<DeviceElementValueChangedEventArgs> EditedValueChanged;

	public bool TryGetCurrentValueAs<TValue>(out TValue value)
	{
		return ConversionHelper.TryConvert(out value, CurrentValue);
	}

	/// <summary>
	/// Unlike the setter, this raises no event and shows no warning.
	/// </summary>
	public void ResetEditedValue()
	{
		editedValue = CurrentValue;
		IsModified = false;
		ModifiedTimestamp = null;
	}

	/// <summary>
	/// The CurrentValue setter raises the current-value event. IsModified is cleared only
	/// afterwards, so that setter does not copy the value back into the edit.
	/// </summary>
	public void ApplyEditedValue()
	{
		CurrentValue = EditedValue;
		IsModified = false;
		ModifiedTimestamp = null;
	}

	/// <summary>
	/// A composed edit is computed rather than stored, so it can change when referenced elements
	/// change. This method compares the computed value with the field and, if they differ, updates
	/// IsModified and raises EditedValueChanged.
	/// </summary>
	public void NotifyEditedValuePotentiallyChanged()
	{
		if (EditedValue.SafeEquals(editedValue))
		{
			return;
		}

		var oldValue = editedValue;
		editedValue = EditedValue;
		UpdateIsModified();

		OnEditedValueChanged(oldValue);
	}

	/// <summary>
	/// The same check as above, but for the current value, raising the current-value event.
	/// </summary>
	public void NotifyCurrentValuePotentiallyChanged()
	{
		if (CurrentValue.SafeEquals(currentValue))
		{
			return;
		}

		var oldValue = currentValue;
		currentValue = CurrentValue;
		UpdateIsModified();

		OnCurrentValueChanged(oldValue);
	}

	/// <summary>
	/// Returns this element together with every element it refers to, directly or indirectly.
	/// </summary>
	public IEnumerable<IDeviceElement> GetReferencedDeviceElements(bool includeThis = true)
	{
		var elements = new HashSet<IDeviceElement>();
		GetReferencedDeviceElements(elements, includeThis);
		return elements;
	}

	private void GetReferencedDeviceElements(HashSet<IDeviceElement> elements, bool includeThis = true)
	{
		// The visited check stops cycles. With includeThis false, this element can still end up in
		// the set: the recursive calls use the default true, so if any element it references
		// points back to it, it is added then.
		if (elements.Contains(this))
		{
			return;
		}

		if (includeThis)
		{
			elements.Add(this);
		}

		// Names that the device does not know are dropped.
		foreach (var element in GetDirectlyReferencedDeviceElementNames().Select((string n) => Device.GetElement(n)).WhereNotNull().ToArray())
		{
			element.GetReferencedDeviceElements(elements);
		}
	}

	public void RecordCurrentValue(DateTime timestamp)
	{
		// Values are only recorded for elements whose definition has IsRecorded set, and null
		// values are skipped.
		if (!Definition.IsRecorded || CurrentValue == null)
		{
			return;
		}

		if (!minRecordedValueTimestamp.HasValue || timestamp < minRecordedValueTimestamp)
		{
			minRecordedValueTimestamp = timestamp;
		}

		if (!maxRecordedValueTimestamp.HasValue || timestamp > maxRecordedValueTimestamp)
		{
			maxRecordedValueTimestamp = timestamp;
		}

		recordedValues.Add(new DeviceElementRecordedValue(timestamp, CurrentValue));
	}

	public DeviceElementRecordedValue[] ConsumeRecordedValues()
	{
		var recordedValues = this.recordedValues.ToArray();
		this.recordedValues.Clear();
		cachedRecordedValues.AddRange(recordedValues);

		// Example: with 30 values cached and 5 consumed, the cache reaches 35, so the 3 oldest are
		// removed.
		const int maxCachedRecordedValues = 32;
		if (cachedRecordedValues.Count > maxCachedRecordedValues)
		{
			cachedRecordedValues.RemoveRange(0, cachedRecordedValues.Count - maxCachedRecordedValues);
		}

		return recordedValues;
	}

	public void ClearCachedRecordedValues()
	{
		cachedRecordedValues.Clear();
	}

	protected override object GetOtherDeviceElementValue(string elementName)
	{
		return Device.GetDeviceElementValue(elementName);
	}

	protected override void SetOtherDeviceElementValue(string elementName, object value)
	{
		// Unknown element names are ignored without any message.
		var otherElement = Device.GetElement(elementName);
		if (otherElement == null)
		{
			return;
		}

		// The value goes in through EditedValue, so the other element's warning, IsModified update
		// and events all apply.
		otherElement.EditedValue = value;
	}

	private void OnEditedValueChanged(object oldValue)
	{
		// Only the first edit sets the time. Reset and Apply clear it again.
		ModifiedTimestamp = ModifiedTimestamp ?? DateTime.UtcNow;


		var newValue = EditedValue;
		// A null value is not logged, but the event is still raised.
		if (newValue != null)
		{
			this.LogInfo(
				$"Device Element: \"{Name}\" changed value from: {oldValue ?? "null"} to {newValue}.");
		}

		EditedValueChanged.Raise(this, new DeviceElementValueChangedEventArgs(oldValue, newValue));
	}

	private void UpdateIsModified()
	{
		// A null edit never counts as modified.
		IsModified = EditedValue != null && !ComparisonHelper.AreEqual(EditedValue, CurrentValue, true);
	}

	IDevice IDeviceElement.Device => Device;
	string IDeviceElement.Name => Name;
	string IDeviceElement.Title => Title;
	string IDeviceElement.Information => Information;
	string IDeviceElement.Unit => Unit;
	string IDeviceElement.Category => Category;
	string IDeviceElement.TrueLabel => TrueLabel;
	string IDeviceElement.FalseLabel => FalseLabel;
	bool IDeviceElement.IsInverted => IsInverted;
	string IDeviceElement.ValidationRegex => ValidationRegex;
	string IDeviceElement.ValidationErrorText => ValidationErrorText;
	string IDeviceElement.PlaceholderText => PlaceholderText;
	string IDeviceElement.FallbackValue => FallbackValue;
	bool IDeviceElement.ShowIsRequiredText => ShowIsRequiredText;
	DeviceElementDefinition IDeviceElement.Definition => Definition;
	DeviceElementAccess? IDeviceElement.Access => Access;
	DeviceElementValueType IDeviceElement.ValueType => ValueType;
	DeviceElementEditorType IDeviceElement.EditorType => EditorType;
	double IDeviceElement.Scaling => Scaling;
	double? IDeviceElement.MinValue => MinValue;
	double? IDeviceElement.MaxValue => MaxValue;
	int IDeviceElement.DecimalCount => DecimalCount;
	Type IDeviceElement.ClrType => ClrType;
	IEnumerable<DeviceElementOption> IDeviceElement.Options => Options;
	bool IDeviceElement.IsPending { get => IsPending; set => IsPending = value; }
	event EventHandler<DeviceElementValueChangedEventArgs> IDeviceElement.CurrentValueChanged
	{
		add
		{
			CurrentValueChanged += value;
		}
		remove { CurrentValueChanged -= value; }
	}

	object IDeviceElement.ApplyModifiers(object value, bool reverse)
	{
		return ApplyModifiers(value, reverse);
	}
}
}
