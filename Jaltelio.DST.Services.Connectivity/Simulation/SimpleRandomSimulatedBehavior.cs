using System;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    /// <summary>
    /// Provides a value randomization based on a Mean and StandardDev set.
    /// </summary>
    public class SimpleRandomSimulatedBehavior : SimulatedBehavior
    {
        private RandomGenerator randomizer;
        /// <summary>
        /// Mean.
        /// </summary>
        public double Mean { get; set; }

        /// <summary>
        /// Standard deviation.
        /// </summary>
        public double StandardDev { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="simulationType"></param>
        /// <param name="mean"></param>
        /// <param name="stdDev"></param>
        public SimpleRandomSimulatedBehavior(SimulationType simulationType, double mean, double stdDev) : base(BehaviorType.Linear, simulationType)
        {
            Mean = mean;
            StandardDev = stdDev;
            randomizer = new RandomGenerator();
        }

        /// <inheritdoc />
        public override object Simulate(object value)
        {
            // The incoming value is ignored. The result is always a double, whatever type was
            // passed.
            return Randomize();
        }

        private double Randomize()
        {
            var u1 = randomizer.NextDouble();
            var u2 = randomizer.NextDouble();
            // Box-Muller transform. For example, u1 ≈ 0.6065 (e^-0.5) and u2 = 0.25 give norm = 1,
            // so the result is Mean + StandardDev.
            var norm = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
            var value = Mean + StandardDev * norm;

            return value;
        }
    }
}
