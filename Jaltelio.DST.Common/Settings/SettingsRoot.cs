/*
 * Base types for settings classes. The generic base gives each concrete class static access to its
 * current values and change event through the provider that Config returns for that type. It also
 * combines the SettingsValidator checks with an optional per-class OnValidate hook.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.Settings.Validation;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Settings
{
    public abstract class SettingsRoot
    {
        internal abstract bool Validate(SettingsRoot oldSettings, List<SettingsValidationItem> messages);
    }

    public abstract class SettingsRoot<TSettings> : SettingsRoot where TSettings : SettingsRoot, new()
    {
        // ここを通じて読み取らせる。
        // 安全にスレッド間の共有にも対応させる。
        // それぞれのプロパティ（型にも）スレッド間の共有に対応させる。
        private static SettingsProvider<TSettings> provider => Config.GetProvider<TSettings>();
        
        /// <summary>
        /// Reads the provider's current instance on each call; a reference held earlier keeps the
        /// old values after a reload.
        /// </summary>
        public static TSettings _ => provider.Settings;

        public static event EventHandler Changed
        {
            add => provider.Changed += value;
            remove => provider.Changed -= value;
        }

        internal override bool Validate(SettingsRoot oldSettings, List<SettingsValidationItem> items)
        {
            // The single & evaluates both sides, so OnValidate runs and adds its items even when
            // the validator has already failed.
            return SettingsValidator<TSettings>.Validate(this as TSettings, (TSettings) oldSettings, items)
                   & OnValidate((TSettings) oldSettings, items);
        }
        
        /// <summary>
        /// Override to add checks against the new or previous values; returning false makes
        /// Validate return false.
        /// </summary>
        protected virtual bool OnValidate(TSettings oldSettings, List<SettingsValidationItem> items)
        {
            return true;
        }
    }
}
