/*
 * Defines the data shapes that a device and its product's element definitions take in JSON.
 * DeviceContract holds a device's identity, its snapshot of element values and its firmware
 * usages. DeviceElementDefinitionContract describes one element, and the smaller classes hang off
 * it. Property contracts nest recursively: expression operands, inputs, lookup cases, range bounds
 * and defaults are themselves property contracts, so one value can be a tree of nodes. Nullable
 * members let an omitted JSON key stay distinguishable from a zero or false value.
 */
using System;

using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    /// <summary>
    /// Versioned as 1.0 through the Contract attribute; Id comes from ModelContract.
    /// </summary>
    [Contract(1, 0)]
    public class DeviceContract : ModelContract {
        public string Name { get; set; }
        public string ProductId { get; set; }
        public string ProductVersion { get; set; }
        public string SerialNumber { get; set; }
        public bool IsAnonymous { get; set; }
        public string AdapterDeviceId { get; set; }
        /// <summary>
        /// Element name and captured value pairs; stays null unless set or present in the JSON.
        /// </summary>
        public SnapshottedElementContract[] Snapshot { get; set; }
        public DeviceFirmwareUsageContract[] FirmwareUsages { get; set; }
    }

    /// <summary>
    /// One element's full definition. Nullable members stay null when the JSON omits them, so an
    /// unspecified access, value type, editor, decimal count or required-text flag can be told
    /// apart from a real value such as ReadOnly, Real or zero.
    /// </summary>
    public class DeviceElementDefinitionContract {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Information { get; set; }
        public string Unit { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Typed object, so after JSON reading it holds whatever Newtonsoft produced for the token,
        /// for example a long for 5, a double for 2.5, or a string or bool.
        /// </summary>
        public object DefaultValue { get; set; }
        public string TrueLabel { get; set; }
        public string FalseLabel { get; set; }
        public bool Inverted { get; set; }
        public bool Recorded { get; set; }
        public bool Snapshotted { get; set; }
        public int? DecimalCount { get; set; }
        public bool Signed { get; set; }
        public string ValidationRegex { get; set; }
        public string ValidationErrorText { get; set; }
        public string PlaceholderText { get; set; }
        public bool? ShowIsRequiredText { get; set; }
        public string FallbackValue { get; set; }
        public DeviceElementAccess? Access { get; set; }
        public DeviceElementValueType? ValueType { get; set; }
        public DeviceElementEditorType? EditorType { get; set; }
        public DeviceElementPropertyContract Scaling { get; set; }
        public DeviceElementRangeContract Range { get; set; }
        public DeviceElementOptionContract[] Options { get; set; }
        public DeviceElementCompositionContract Composition { get; set; }
        public DeviceElementConditionContract[] Conditions { get; set; }
        public DeviceElementSimulationDefinitionContract Simulation { get; set; }
        public DeviceElementPopUpMessage PopUpMessage { get; set; }
    }

    public class DeviceElementPopUpMessage {
        public bool TriggerValue { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Both bounds are property contracts, so a limit may be a computed tree rather than a
    /// constant.
    /// </summary>
    public class DeviceElementRangeContract {
        public DeviceElementPropertyContract Min { get; set; }
        public DeviceElementPropertyContract Max { get; set; }
    }

    /// <summary>
    /// One node of a property tree, with its kind chosen by Type. Input, Default, the Expression
    /// operands and the members of each lookup case are themselves nodes, so a value can nest to
    /// any depth.
    /// </summary>
    public class DeviceElementPropertyContract {
        public DeviceElementPropertyType Type { get; set; }
        public object Value { get; set; }
        public string Element { get; set; }
        public DeviceElementPropertyExpressionContract Expression { get; set; }
        public DeviceElementPropertyContract Input { get; set; }
        public DeviceElementPropertyLookupCaseContract[] Cases { get; set; }
        public DeviceElementPropertyContract Default { get; set; }
    }

    public class DeviceElementPropertyExpressionContract {
        public DeviceElementPropertyExpressionOperator Operator { get; set; }
        /// <summary>
        /// Starts as an empty array, so an expression read without an Operands key has zero
        /// operands rather than null.
        /// </summary>
        public DeviceElementPropertyContract[] Operands { get; set; } = new DeviceElementPropertyContract[0];
    }

    /// <summary>
    /// One bracket of a lookup: a Min and Max pair with inclusivity flags, and the Output node tied
    /// to that bracket.
    /// </summary>
    public class DeviceElementPropertyLookupCaseContract {
        public DeviceElementPropertyContract Min { get; set; }
        public DeviceElementPropertyContract Max { get; set; }
        /// <summary>
        /// Plain bools, so both flags are false when the JSON leaves them out.
        /// </summary>
        public bool IsMinInclusive { get; set; }
        public bool IsMaxInclusive { get; set; }
        public DeviceElementPropertyContract Output { get; set; }
    }

    public class DeviceElementOptionContract {
        public string Title { get; set; }
        /// <summary>
        /// Nullable, so an option given without a number keeps null rather than 0.
        /// </summary>
        public int? Value { get; set; }
    }

    /// <summary>
    /// Type picks among Mapping, Formatting, Computation, Callback and Timestamp, each with its own
    /// member below; Fallback is a separate untyped value.
    /// </summary>
    public class DeviceElementCompositionContract {
        public DeviceElementCompositionType Type { get; set; }
        public object Fallback { get; set; }
        public DeviceElementCompositionMappingContract[] Mappings { get; set; }
        public DeviceElementCompositionFormattingContract Formatting { get; set; }
        public DeviceElementCompositionTimestampContract Timestamp { get; set; }
        public DeviceElementCompositionComputationContract Computation { get; set; }
        /// <summary>
        /// A delegate rather than data; it holds code to call, not a stored value.
        /// </summary>
        public Func<object> GetValueCallback { get; set; }
    }

    /// <summary>
    /// Pairs an output Value with a list of element names and the property nodes given for them.
    /// </summary>
    public class DeviceElementCompositionMappingContract {
        public object Value { get; set; }
        public DeviceElementCompositionMappingElementContract[] Elements { get; set; }
    }

    public class DeviceElementCompositionComputationContract {
        public DeviceElementPropertyContract Value { get; set; }
    }

    public class DeviceElementCompositionMappingElementContract {
        public string Name { get; set; }
        public DeviceElementPropertyContract Value { get; set; }
    }

    /// <summary>
    /// Format is a string, and Inputs is an ordered array in which each entry wraps a property
    /// tree.
    /// </summary>
    public class DeviceElementCompositionFormattingContract {
        public string Format { get; set; }
        public DeviceElementCompositionInputContract[] Inputs { get; set; }
    }

    public class DeviceElementCompositionTimestampContract {
        public string Format { get; set; }
        /// <summary>
        /// Nullable, so an omitted key leaves it null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? BaseLine { get; set; }
        public DeviceElementCompositionInputContract Input { get; set; }
    }

    public class DeviceElementCompositionInputContract {
        public DeviceElementPropertyContract Value { get; set; }
    }

    public class DeviceElementSimulationDefinitionContract {
        public object DefaultValue { get; set; }
        public DeviceElementSimulationBehaviorContract Behavior { get; set; }
        /// <summary>
        /// Nullable, so a missing delay stays null, unlike the non-nullable delays in
        /// SimulatorSettingsContract, which read as zero.
        /// </summary>
        public TimeSpan? WriteValueAsyncDelay { get; set; }
    }

    public class DeviceElementSimulationBehaviorContract {
        public DeviceElementSimulationBehaviorType Type { get; set; }
        /// <summary>
        /// Kept as an untyped JObject whose keys depend on Type. Wave is the only Type declared,
        /// and a wave-shaped settings class follows.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Settings { get; set; }
    }

    public class DeviceElementSimulationWaveBehaviorSettingsContract {
        public DeviceElementSimulationWaveBehaviorMode Mode { get; set; }
        /// <summary>
        /// Period defaults to one second when omitted; Mode then falls to Sine, the first member,
        /// and both bounds fall to 0.
        /// </summary>
        public TimeSpan Period { get; set; } = TimeSpan.FromSeconds(1);
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
