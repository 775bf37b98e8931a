/*
 * Holds the simulated value of one device element of a Simulator. The value lives in a private
 * field; composed elements instead read and write it through the base class's composed-value
 * handling, which reaches sibling elements through the owner's GetDeviceElement. Setting the value
 * converts it to the element's CLR type and, unless the element has a simulation behavior, marks
 * the owner for saving. Behavior elements are driven by UpdateBehavior, which the owner calls on
 * its timer with the elapsed seconds.
 */
using System;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Simulation
{
    public class SimulatorDeviceElement : DeviceElementBase
    {
        ///////////////////////////////////////////////////////////////////////////
        #region Private Declarations...
        ///////////////////////////////////////////////////////////////////////////

        private readonly Simulator owner;
        private object? currentValue = null;
        
        /// <summary>
        /// Shared by all elements to generate RANDOM_INT defaults.
        /// </summary>
        private static RandomGenerator rand = new RandomGenerator();

        #endregion // Private Declarations
        ///////////////////////////////////////////////////////////////////////////
        #region Constructors...
        ///////////////////////////////////////////////////////////////////////////

        public SimulatorDeviceElement(Simulator owner, DeviceElementDefinition definition, bool isCreation) : base(definition)
        {
            this.owner = owner;

            // Only new simulators take the configured default here. Loaded ones start at null and
            // are filled by the owner's SetupElements and the stored values.
            if (isCreation)
            {
                this.currentValue = GetDefaultValue();
            }
        }

        #endregion // Constructors
        ///////////////////////////////////////////////////////////////////////////
        #region Model Properties...
        ///////////////////////////////////////////////////////////////////////////

        public bool HasBehavior => Definition.Simulation?.Behavior != null;

        public override object? CurrentValue
        {
            get => IsComposed ? GetComposedValue() : currentValue;
            set
            {
                if (IsComposed)
                {
                    SetComposedValue(value);
                    return;
                }

                var oldValue = currentValue;

                if (value == null)
                {
                    currentValue = null;
                }
                else
                {
                    currentValue = ConversionHelper.Convert(value, ClrType);
                }

                // A null, or a conversion that gives null, becomes the CLR default, so a
                // non-composed element of a value type never reads back null.
                currentValue = currentValue ?? ClrType.GetDefaultValue();

                // Behavior-driven changes don't flag a save; otherwise each 100 ms update would
                // mark the owner dirty and the one-second auto-save would write every time. Their
                // current values still go into any save triggered by other changes.
                if (!HasBehavior)
                {
                    owner.IsSaveRequired = true;
                }

                OnCurrentValueChanged(oldValue);
            }
        }

        #endregion // Model Properties
        ///////////////////////////////////////////////////////////////////////////
        #region Internal Properties...
        ///////////////////////////////////////////////////////////////////////////

        public void UpdateBehavior(double time)
        {
            var behaviorType = Definition.Simulation?.Behavior?.Type;
            // Only the wave behavior type is handled; any other type leaves the value untouched.
            if (behaviorType == DeviceElementSimulationBehaviorType.Wave)
            {
                var settings = Definition.Simulation!.Behavior!.GetSettings<DeviceElementSimulationWaveBehaviorSettings>();
                UpdateWaveBehavior(settings, time);
            }
        }

        private object? GetDefaultValue()
        {
            try
            {
                // A simulation-specific default takes precedence over the definition's default.
                var defaultValue = Definition.Simulation?.DefaultValue ?? DefaultValue;

                if (defaultValue is string defaultValueText)
                {
                    // For example, "RANDOM_INT:5,10" splits on ':' and then ',' into low 5 and
                    // high 10 for rand.Next. Without a ':' part, with only one number, or with an
                    // unparsable number, the matching bound stays at 0 or 65535.
                    if (defaultValueText.Contains("RANDOM_INT"))
                    {
                        int low = 0;
                        int high = 65535;
                        defaultValueText = defaultValueText.Remove("%");
                        var parts = defaultValueText.Split(':');
                        if (parts.Length > 1)
                        {
                            parts = parts[1].Split(',');
                            if (parts.Length > 1)
                            {
                                if (int.TryParse(parts[0], out int newLow))
                                {
                                    low = newLow;
                                }
                                if (int.TryParse(parts[1], out int newHigh))
                                {
                                    high = newHigh;
                                }
                            }
                        }

                        defaultValue = rand.Next(low, high);
                    }
                }

                defaultValue = ConversionHelper.Convert(defaultValue, ClrType);

                return defaultValue;
            }
            catch
            {
                return null;
            }
        }

        private void UpdateWaveBehavior(DeviceElementSimulationWaveBehaviorSettings settings, double time)
        {
            double value = 0;
            // Each mode produces a fraction from 0 to 1, which is scaled onto MinValue..MaxValue
            // at the end.
            var range = settings.MaxValue - settings.MinValue;
            var period = settings.Period.TotalSeconds;

            switch (settings.Mode)
            {
                case DeviceElementSimulationWaveBehaviorMode.Sine:
                    // For example, a 10 s period at time 2.5 s gives phase 0.25, sin(π/2) = 1 and
                    // fraction 1 (MaxValue); at time 0 the fraction is 0.5, the midpoint.
                    value = (Math.Sin(((time / period).DecimalPart()) * Math.PI * 2) + 1) / 2;
                    break;

                case DeviceElementSimulationWaveBehaviorMode.Square:
                    // The whole number of elapsed periods decides the level: at time 5 s with a 10
                    // s period that number is 0 (even), giving MaxValue; at time 15 s it is 1
                    // (odd), giving MinValue.
                    value = !(time / period).FloorToInt().IsOdd() ? 1 : 0;
                    break;

                case DeviceElementSimulationWaveBehaviorMode.Triangle:
                    // The shift lines the triangle up with the sine. Phase 0 goes 0.75, then 0.25,
                    // then 0.5 (midpoint); phase 0.25 goes 0, then 0.5, then 1 (MaxValue); phase
                    // 0.75 goes 0.5, then 0, then 0 (MinValue).
                    var cycleValue = (time / period).DecimalPart() - 0.25;
                    if (cycleValue < 0)
                    {
                        cycleValue += 1;
                    }
                    cycleValue -= 0.5;
                    cycleValue = cycleValue.Abs();
                    value = cycleValue * 2;
                    break;
            }

            // For example, MinValue 10, MaxValue 30 and fraction 0.5 give 20. Assigning through
            // CurrentValue converts the result to the element's type without flagging a save.
            CurrentValue = settings.MinValue + (range * value);
        }

        #endregion // Internal Properties
        ///////////////////////////////////////////////////////////////////////////
        #region DeviceElementBase Members...
        ///////////////////////////////////////////////////////////////////////////

        protected override object? GetOtherDeviceElementValue(string elementName)
        {
            // Unknown sibling names read as null.
            var element = owner.GetDeviceElement(elementName);
            return element?.CurrentValue;
        }

        protected override void SetOtherDeviceElementValue(string elementName, object? value)
        {
            var element = owner.GetDeviceElement(elementName);
            // Writes to an unknown sibling are dropped silently.
            if (element == null) return;

            element.CurrentValue = value;
        }

        #endregion // DeviceElementBase Members
    }
}
