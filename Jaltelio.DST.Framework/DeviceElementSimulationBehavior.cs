/*
 * Stores a simulation behavior type and, only for Wave behaviors that have settings, a typed
 * settings object converted from the contract's JSON with Json.NET. GetSettings returns that
 * object cast to the requested class, or null when there are no settings or the type does not
 * match.
 */
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementSimulationBehavior
    {
        private readonly object settings;

        public DeviceElementSimulationBehavior(DeviceElementSimulationBehaviorContract contract)
        {
            Type = contract.Type;

            if (contract.Settings != null && Type == DeviceElementSimulationBehaviorType.Wave)
            {
                var settingsContract = contract.Settings.ToObject<DeviceElementSimulationWaveBehaviorSettingsContract>();
                this.settings = new DeviceElementSimulationWaveBehaviorSettings(settingsContract);
            }
        }

        public DeviceElementSimulationBehaviorType Type { get; }

        public TSettings GetSettings<TSettings>()
            where TSettings : class 
        {
            return settings as TSettings;
        }
    }
}
