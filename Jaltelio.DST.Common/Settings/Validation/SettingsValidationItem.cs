/*
 * Immutable pair of a severity level and a message, collected into the list passed through
 * Validate.
 */
namespace Jaltelio.DST.Settings.Validation {
    public class SettingsValidationItem {
        public SettingsValidationItem(SettingsValidationLevel level, string message) {
            this.Level = level;
            this.Message = message;
        }

        public SettingsValidationLevel Level { get; }
        public string Message { get; }
    }
}
