/*
 * Lists the three Pim log kinds: alarm, event and data.
 */
namespace Jaltelio.DST.Services.Connectivity.Pim.Log
{
    public enum PimLogType
    {
        Alarm,
        Event,
        Data
    }
}
