/*
 * Fixed kebab-case event names. Elsewhere events are also named by plain strings, as in the Event
 * field of handler definitions and the eventName parameter of IDevice.RaiseEventAsync. Because
 * these are const, each value is copied into calling code at build time, so an edit reaches only
 * callers that are rebuilt.
 */
namespace Jaltelio.DST.Framework {
    public static class DeviceEvents {
        public const string DidConnect = "did-connect";
        public const string WillDisconnect = "will-disconnect";
        public const string DidDisconnect = "did-disconnect";
        public const string SetToNormalMode = "set-to-normal-mode";
        public const string Heartbeat = "heartbeat";
        public const string BeginInstallFirmwarePackage = "begin-install-firmware-package";
        public const string EndInstallFirmwarePackage = "end-install-firmware-package";
        public const string BeginInstallFirmwareFiles = "begin-install-firmware-files";
        public const string EndInstallFirmwareFiles = "end-install-firmware-files";
        public const string ResetAlarms = "reset-alarms";
    }
}
