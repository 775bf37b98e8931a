/*
 * Maps DriveSupport error codes to readable English text by their numeric value, grouped into
 * general, firmware upgrade, PLC and drive-state ranges. Both the exception message and the
 * bricked-drive recovery result get their text here.
 */
using DriveSupport;

namespace Jaltelio.DST.Services.Domain.Firmware.Optibus {
    /// <summary>
    /// Holds only a static method; creating instances serves no purpose.
    /// </summary>
    public class OptibusErrorHelper {
        /// <summary>
        /// Switches on the enum's integer value, so the text is right only while the library's enum
        /// values match these hex codes.
        /// </summary>
        public static string GetMessageForErrorCode(DriveSupport.DriveSupport.ErrCodeIndex errCode) {
            // Normal part
            // 0x00-0x1F
            switch ((int) errCode) {
                // Codes 0x13 to 0x1F are not listed and fall through to "Unknown error".
                case 0x00: return "No error";
                case 0x01: return "Key provided is incorrect";
                case 0x02: return "Folder of drive support files is empty";
                case 0x03: return "There are no valid drive support files, file is corrupted or with wrong key";
                case 0x04: return "Cannot setup comms with specified setting";
                case 0x05: return "Failed to read drive ID from drive";
                case 0x06: return "Failed to read parameter from drive";
                case 0x07: return "Failed to read drive information from drive";
                case 0x08: return "Selected target drive does not support this function";
                case 0x09: return "Cannot open comport, possible reason is that it is used by other application";
                case 0x0A: return "Lost communication or comport is not open";
                case 0x0B: return "Badge mismatch";
                case 0x0C: return "Failed to get drive status";
                case 0x0D: return "Failed to control drive, such as start drive, stop drive, reset drive";
                case 0x0E: return "Failed to set speed reference";
                // Same text as 0x06, so the text alone does not tell the two codes apart; the
                // exception message also shows the code.
                case 0x0F: return "Failed to read parameter from drive";
                case 0x10: return "Failed to write parameter to drive";
                case 0x11: return "Counter of parameter set written to drive are not correct";
                case 0x12: return "Failed to default drive";

                // Drive support related error
                // 0x20-0x3F
                case 0x20: return "Multiple drives are detected in the same network, please disconnect other drives from network.";
                // Codes from 0x20 cover the firmware upgrade path that ApplyFirmware uses; 0x3B to
                // 0x3F are not listed.
                case 0x21: return "Selected target drive does not support firmware upgrade function.";
                case 0x22: return "Drive is not in inhibit mode (P2 drive) or stop mode (other drives)";
                // 0x66 gives a similar external 24V message from the drive-state group.
                case 0x23: return "Drive is in external 24V mode, it is not possible to update drive firmware.";
                case 0x24: return "No firmware files are selected, both ioPath and psPath are invalid";
                case 0x25: return "Failed to update selected firmware, such as drive is in IO bootloader mode, but IO firmware path is invalid.";
                case 0x26: return "Selected file is invalid";
                case 0x27: return "Incompatible file type or corrupted data in file";
                case 0x28: return "Could not decrypt the firmware file";
                case 0x29: return "No data in selected file";
                case 0x2A: return "Firmware upgrade file has invalid content";
                case 0x2B: return "No drive information in firmware file or drive information is not in correct format";
                case 0x2C: return "Drive type mismatch";
                case 0x2D: return "Drive size mismatch";
                case 0x2E: return "Drive firmware version is out of range of version number file supports";
                case 0x2F: return "Drive badge mismatch";
                case 0x30: return "Hardware mismatch";
                // 0x47 in the PLC group returns the same text.
                case 0x31: return "Serial number mismatch";
                case 0x32: return "Voltage mismatch";
                case 0x33: return "Power mismatch";
                case 0x34: return "Input phase mismatch";
                case 0x35: return "Failed to force drive into upgrade mode";
                case 0x36: return "Failed to read bootloader information";
                case 0x37: return "Failed to reserve drive parameter and PLC";
                case 0x38: return "No reply or reply timeout during firmware update";
                case 0x39: return "Wrong reply from drive during firmware update";
                case 0x3A: return "Failed to update drive firmware, unknown reason PLC program";

                // Drive support related error
                // 0x40-0x4f
                case 0x40: return "No PLC data file selected";
                // PLC download codes run from 0x40 to 0x49; 0x4A to 0x4F are not listed.
                case 0x41: return "PLC function does not support by selected drive";
                case 0x42: return "Drive is not in correct status, such as drive is running";
                case 0x43: return "Error reply from drive during PLC downloading";
                case 0x44: return "Comms lost during PLC downloading";
                case 0x45: return "Unknown error during PLC downloading";
                case 0x46: return "Failed to load PLC data file";
                case 0x47: return "Serial number mismatch";
                case 0x48: return "Serial number is not in correct format";
                case 0x49: return "Failed to save PLC data file";

                // Drive related error
                // 0x50 - 0x5f
                case 0x50: return "Drive is tripped";
                // Codes from 0x50 report the drive's own state, such as running, tripped or locked
                // parameters.
                case 0x51: return "Drive is in standby mode";
                case 0x52: return "Drive is running";
                case 0x53: return "Checksum wrong";
                case 0x54: return "Parameter is locked";
                case 0x55: return "Hardware is not ready (not enabled)";
                case 0x56: return "Drive is in terminal control mode";
                case 0x57: return "Parameter index over limit";
                case 0x58: return "Speed reference over limit";
                case 0x59: return "Drive is busy to process parameter, wait until it is free";
                case 0x5A: return "Drive is in master/slave operation mode";
                case 0x5B: return "Parameter list writing function is not completed";
                case 0x5C: return "Value is out of range";
                case 0x5D: return "Drive is in inhibit mode";
                case 0x5E: return "Drive is in under voltage mode";
                case 0x5F: return "Power rating mismatch";

                // Drive related error
                // 0x60-0x6f
                case 0x60: return "Parameter write error";
                // Codes 0x6A to 0x6E are not listed; only 0x6F is mapped above this group.
                case 0x61: return "Parameter read error";
                case 0x62: return "No valid data in internal memory";
                case 0x63: return "Password wrong";
                case 0x64: return "PLC program incomplete";
                case 0x65: return "PLC program target error";
                case 0x66: return "Drive is in external 24V mode";
                case 0x67: return "Drive is in bypass mode";
                case 0x68: return "Motor changeover delay";
                case 0x69: return "No valid PLC program";

                // 0x6F
                case 0x6F: return "Command is not supported";

                // Any code not listed, including every value above 0x6F, ends here rather than
                // throwing.
                default: return "Unknown error";
            }
        }
    }
}
