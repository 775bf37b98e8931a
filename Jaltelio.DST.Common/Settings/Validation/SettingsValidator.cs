/*
 * Checks a settings object against its data annotations and turns each failure into an error item.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Jaltelio.DST.Settings.Validation
{
    /// <summary>
    /// Checks the data annotations ([Required], [Range], ...) of a settings class.
    /// </summary>
    public static class SettingsValidator<TSettings> where TSettings : SettingsRoot
    {
        public static bool Validate(TSettings settings, TSettings oldSettings, List<SettingsValidationItem> items)
        {
            var results = new List<ValidationResult>();
            // True checks every attribute, not only [Required]; objects held in properties are not
            // validated themselves.
            var isValid = Validator.TryValidateObject(settings, new ValidationContext(settings), results, true);

            foreach (var result in results)
            {
                items.Add(new SettingsValidationItem(SettingsValidationLevel.Error, result.ErrorMessage));
            }

            return isValid;
        }
    }
}
