namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    /// <summary>
    /// Base structure for all simulated behaviors.
    /// <br/><br/>
    /// These are applied in the <see cref="IBehavior"/> execution in order to
    /// mimic behavior from the connected device.
    /// </summary>
    public abstract class SimulatedBehavior : IBehavior
    {
        /// <summary>
        /// Both fields are readonly and set only in the constructor, so they never change after
        /// creation.
        /// </summary>
        private readonly BehaviorType behavior;
        private readonly SimulationType simulationType;

        /// <inheritdoc/>
        public BehaviorType Behavior => behavior;

        /// <summary>
        /// Simulation type.
        /// </summary>
        public SimulationType SimulationType => simulationType;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="behavior"></param>
        /// <param name="simulationType"></param>
        protected SimulatedBehavior(BehaviorType behavior, SimulationType simulationType)
        {
            // Subclasses choose the BehaviorType through this call. The caller supplies the
            // SimulationType.
            this.behavior = behavior;
            this.simulationType = simulationType;
        }

        /// <summary>
        /// Simulates behavior for a value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public abstract object Simulate(object value);
    }
}
