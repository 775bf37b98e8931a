/*
 * Whether a raised event goes to the device itself or to its adapter; RaiseEventAsync defaults to
 * Self.
 */
namespace Jaltelio.DST.Framework {
    public enum DeviceEventTarget {
        Self,
        Adapter
    }
}
