/*
 * Three simulation modes, reported by IBehavior: kick on access, kick on read, or continuous.
 */
namespace Jaltelio.DST.Services.Connectivity.Simulation
{
    public enum SimulationType
    {
        KickOnAccess,
        KickOnRead,
        Continuous,
    }
}
