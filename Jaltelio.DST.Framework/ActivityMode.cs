/*
 * Four ways an activity can be shown, plus Disabled to turn it off.
 */
namespace Jaltelio.DST.Framework {
    public enum ActivityMode {
        InPlace,
        Page,
        Dialog,
        Disabled
    }
}
