/*
 * Outcome of a monitor response: success, still pending, or error.
 */
namespace Jaltelio.DST.Services.Connectivity.Pim
{
    public enum MonitorResponseType
    {
        Success,
        Pending,
        Error
    }
}
