/*
 * Lists the ways Optibus firmware can be applied, including a forced apply.
 */
namespace Jaltelio.DST.Services.Domain.Firmware.Optibus
{
    public enum OptibusFirmwareApplicationMethod
    {
        IO,
        PS,
        PLC,
        ForceApply
    }
}
