/*
 * Describes one device value and everything needed to show and edit it: labels, units, validation
 * text and regex, range, scaling, decimals, editor type and options. Each element has a current
 * value and a separate, settable edited value. ApplyEditedValue and ResetEditedValue act on the
 * edit, and IsModified reports whether an edit is outstanding. Separate events announce changes to
 * the current value and to the edited value.
 */
using System;
using System.Collections.Generic;

namespace Jaltelio.DST.Framework
{
    public interface IDeviceElement
    {
        IDevice Device { get; }

        string Name { get; }
        string Title { get; }
        string Information { get; }
        string Unit { get; }
        string Category { get; }
        string TrueLabel { get; }
        string FalseLabel { get; }
        bool IsInverted { get; }
        string ValidationRegex { get; }
        string ValidationErrorText { get; }
        string PlaceholderText { get; }
        string FallbackValue { get; }
        bool ShowIsRequiredText { get; }
        DeviceElementDefinition Definition { get; }
        /// <summary>
        /// This is nullable, so an element may have no access level set at all.
        /// </summary>
        DeviceElementAccess? Access { get; }
        DeviceElementValueType ValueType { get; }
        DeviceElementEditorType EditorType { get; }
        double Scaling { get; }
        /// <summary>
        /// MinValue and MaxValue are nullable independently, so one side of the range can be left
        /// unbounded.
        /// </summary>
        double? MinValue { get; }
        double? MaxValue { get; }
        int DecimalCount { get; }
        Type ClrType { get; }
        IEnumerable<DeviceElementOption> Options { get; }

        object CurrentValue { get; }
        object EditedValue { get; set; }
        bool IsModified { get; }
        bool IsPending { get; set; }
        /// <summary>
        /// This is typed as object alongside CurrentValue, so the last raw reading is kept apart
        /// from the current value.
        /// </summary>
        object LastReadRawValue { get; }

        event EventHandler<DeviceElementValueChangedEventArgs> CurrentValueChanged;
        event EventHandler<DeviceElementValueChangedEventArgs> EditedValueChanged;

        /// <summary>
        /// reverse defaults to false, so a plain call converts in the forward direction and passing
        /// true asks for the opposite direction.
        /// </summary>
        object ApplyModifiers(object value, bool reverse = false);
        void ResetEditedValue();
        void ApplyEditedValue();
        /// <summary>
        /// includeThis defaults to true, so the element itself is part of the result unless the
        /// caller passes false.
        /// </summary>
        IEnumerable<IDeviceElement> GetReferencedDeviceElements(bool includeThis = true);
        /// <summary>
        /// Takes a string-to-string translation delegate, so the formatted text can be localized by
        /// the caller.
        /// </summary>
        string GetCurrentValueFormatted(Func<string, string> translate);
    }
}
