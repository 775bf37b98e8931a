/*
 * Flags for when a factory reset applies. Manual is 1 and Upgrade is 2, and ManualUpgrade is their
 * bitwise OR, which is 3. A bitwise AND of ManualUpgrade with either flag is therefore nonzero.
 */
namespace Jaltelio.DST.Framework.Firmware
{
    public enum FactoryResetUsage
    {
        Manual = 1 << 0,
        Upgrade = 1 << 1,
        ManualUpgrade = Manual | Upgrade
    }
}
