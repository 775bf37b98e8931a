/*
 * Logs each item from the settings' own check at its own level, or at info for any level other
 * than error and warning, and returns the validity the check reports.
 */
using System.Collections.Generic;

using Jaltelio.DST.Logging;
using Jaltelio.DST.Settings.Validation;

namespace Jaltelio.DST.Settings
{
    public partial class SettingsProvider<TSettings>
    {
        // 検証結果をログに出し、エラーが無ければ true を返す
        private bool ValidateSettings(TSettings settings)
        {
            var items = new List<SettingsValidationItem>();
            // The provider's current Settings is passed as the second argument, so the check can
            // compare against it.
            var isValid = settings.Validate(this.Settings, items);

            foreach (var item in items)
            {
                var message = $"Settings \"{Name}\": {item.Message}";
                switch (item.Level)
                {
                    case SettingsValidationLevel.Error:
                        this.LogError(message);
                        break;
                    case SettingsValidationLevel.Warning:
                        this.LogWarning(message);
                        break;
                    default:
                        this.LogInfo(message);
                        break;
                }
            }

            return isValid;
        }
    }
}
