/*
 * Simulate takes a value and returns a new one; each implementation reports its BehaviorType and
 * SimulationType.
 */
namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    public interface IBehavior
    {
        BehaviorType Behavior { get; }
        SimulationType SimulationType { get; }

        object Simulate(object value);
    }
}
