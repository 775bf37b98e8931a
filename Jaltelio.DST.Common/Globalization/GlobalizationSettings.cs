/*
 * Settings root that holds a single value, the default language as a string.
 */
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Globalization
{
    public class GlobalizationSettings :
        SettingsRoot<GlobalizationSettings>
    {
        //  Properties
        //
        public string DefaultLanguage { get; set; }
    }
}
