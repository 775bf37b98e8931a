/*
 * Sorts Pim monitor properties into pump info, parameter, or miscellaneous groups.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    public enum PimMonitorPropertType
    {
        PumpInfo,
        Parameter,
        Misc
    }
}
