/*
 * Holds fixed English text as string constants: labels, status messages and format templates with
 * numbered placeholders. Because they are const, each value is copied into calling code at compile
 * time, so an edit here reaches another assembly only after that assembly is rebuilt.
 */
namespace Jaltelio.DST
{
    /// <summary>
    /// Static, so it is never instantiated and every member is read as DeveloperStrings.Name.
    /// </summary>
    public static class DeveloperStrings
    {
        /// <summary>
        /// Held as a plain dotted string, so ordering versions needs parsing first: compared as
        /// text, "1.0.10" sorts before "1.0.4".
        /// </summary>
        public const string RecommendedPCMProductVersion = "1.0.4";
        public const string ReleaseCandidate = "RELEASE CANDIDATE";

        public const string PrintLooseStrings = "Print loose strings";
        public const string RaiseEvent = "Raise event";
        public const string EventName = "Event name";
        public const string Target = "Target";
        public const string PrintModifiedToConsole = "Print modified to console";
        public const string OpenDumpView = "Open dump view";

        /// <summary>
        /// Singular and plural forms are separate constants, so a caller chooses the one that fits
        /// its count.
        /// </summary>
        public const string RawDump = "Raw Dump";
        public const string RawDumps = "Raw dumps";
        public const string ReadRawDumpFromDevice = "Read raw dump from the device";
        public const string WriteRawDumpToDevice = "Write raw dump to the device";
        public const string FailedToWriteRawDumpToDevice = "Failed to write raw dump to the device.";
        public const string RawDumpSuccessfullyWrittenToDevice = "Raw dump successfully written to the device.";
        public const string SelectRawDump = "Select raw dump";

        public const string ChangeProduct = "Change product";
        public const string DiscardSessions = "Discard sessions";

        public const string Commands = "Commands";
        /// <summary>
        /// {0} takes the command name, and the escaped \" puts literal quotes around it, e.g. a
        /// command named Reset gives: The command "Reset" is no longer available for execution.
        /// </summary>
        public const string CommandNoLongerAvailable = "The command \"{0}\" is no longer available for execution.";

        public const string Description = "Description";

        public const string Devices = "Devices";
        public const string Device = "Device";

        public const string ReadingRawConfigurationFromDevice = "Reading raw configuration from device";
        public const string TheSerialNumberInTheSpecifiedRawDumpDoesNotMatchOnOfTheDevice = "The serial number in the specified raw dump does not match the one of the current device.";
        public const string TheProtocolUsedInTheSpecifiedRawDumpDoesNotMatchOneOfTheCurrentConnection = "The protocol used in the specified raw dump does not match the one of the current connection.";
        /// <summary>
        /// Needs two arguments in order, the verification name then the sequence name; passing only
        /// one to string.Format throws FormatException.
        /// </summary>
        public const string OneOrMoreConditionsOfVerificationInSequenceWereNotMet = "One or more conditions of verification \"{0}\" in sequence \"{1}\" were not met.";

        public const string ResettingFirmware = "Resetting firmware";
        public const string WritingRawConfigurationToDevice = "Writing raw configuration to the device.";

        public const string TriggeringUpdate = "Triggering update";

        /// <summary>
        /// {0} is the device name and {1} its site id; swapping the arguments swaps them in the
        /// message.
        /// </summary>
        public const string DeletingRemovedRecentlyConnectedDevice = "Device: \"{0}\" with site id: \"{1}\" was removed from recent connections as it could not be found on disk.";

        public const string ProductSupportVersion = "Product support version";

        /// <summary>
        /// {0} receives the version; the surrounding words stay fixed.
        /// </summary>
        public const string VersionOfPCMUsed = "Version {0} of PCM used.";
        public const string InsufficientUSBsUsed = "Insufficient USBs connected to PCM.";
        public const string SufficientUSBsUsed = "Dual USBs connected to PCM.";
        public const string OldPCMVersion = "PCM 001 software version is obsolete.";
        public const string OldPCMVersionSfls = "PCM version is too old for leakage sensor. User should upgrade PCM.";
        public const string UserAcknowledgedInsufficientUSBs = "User acknowledged upgrade without dual USB cables.";
        /// <summary>
        /// {0} is the cable count when the upgrade starts, e.g. 1 gives "...starting upgrade: 1".
        /// </summary>
        public const string NumberOfUSBsUsed = "Number of USB cables connected to PCM when starting upgrade: {0}";
        public const string ChinaDongle = "CHINA";
        public const string PCM = "PCM";
        public const string Exsys = "EXSYS";
        public const string Adam = "ADAM";
        public const string Unknown = "UNKNOWN";


        public const string ReconnectProduct = "Reconnect product";
        public const string EnableFtdiReminder = "Enable FTDI reminder";
        public const string DisableFtdiReminder = "Disable FTDI reminder";

        public const string FtdiReminderEnabled = "FTDI driver reminder has now been enabled.";
        public const string FtdiReminderDisabled = "FTDI driver reminder has now been disabled.";

        public const string OpenImcAPIDocs = "Open IMC API Docs";


    }
}
