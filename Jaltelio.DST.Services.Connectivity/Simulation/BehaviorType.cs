/*
 * Kinds of simulation behavior, reported by the IBehavior.Behavior property: linear or simple
 * random.
 */
namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    public enum BehaviorType
    {
        Linear,
        SimpleRandom
    }
}
