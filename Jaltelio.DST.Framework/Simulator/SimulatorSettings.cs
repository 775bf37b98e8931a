/*
 * Settings root, typed on itself, holding a single IsEnabled flag for the simulator.
 */
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Framework.Simulator
{
    public class SimulatorSettings : SettingsRoot<SimulatorSettings>
    {
        public bool IsEnabled { get; set; }
    }
}
