using System;

namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    /// <summary>
    /// Handles the linear increment of the value <see cref="Increment"/> until
    /// the min <see cref="Min"/> or max <see cref="Max"/> is reached.
    /// </summary>
    public class LinearSimulatedBehavior : SimulatedBehavior
    {
        /// <summary>
        /// Increment.
        /// </summary>
        public double Increment { get; set; }

        /// <summary>
        /// Min value.
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        /// Max value.
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="LinearSimulatedBehavior"/>.
        /// </summary>
        /// <param name="simulationType"></param>
        /// <param name="increment"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public LinearSimulatedBehavior(SimulationType simulationType, double increment, int min, int max) : base(BehaviorType.Linear, simulationType)
        {
            Increment = increment;
            Min = min;
            Max = max;
        }

        /// <inheritdoc />
        public override object Simulate(object value)
        {
            // The value must be non-null and IConvertible. The result is converted back to its
            // type.
            var type = value.GetType();
            var currentValue = Convert.ToDouble(value);

            // Increment keeps the direction between calls, so the value bounces between Min and
            // Max.
            currentValue += Increment;

            // For example, value 8 with Increment 3 and Max 10 gives 11. That is clamped to 10,
            // Increment becomes -3, and the next call returns 7.
            if (currentValue >= Max)
            {
                currentValue = Max;
                Increment *= -1;
            }
            else if (currentValue <= Min)
            {
                currentValue = Min;
                Increment *= -1;
            }

            // An integer input is rounded back to an integer here.
            return Convert.ChangeType(currentValue, type);
        }
    }
}
