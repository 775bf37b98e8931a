/*
 * Internal outcome of a Pim connection attempt: none, clean, or configured.
 */
namespace Jaltelio.DST.Services.Connectivity.Pim
{
    internal enum PimConnectionResult
    {
        NoConnection,
        CleanPimConnected,
        ConfiguredPimConnected
    }
}
