/*
 * Settings root for Modbus RTU read and write timeouts, one second each by default.
 */
using System;

namespace Jaltelio.DST.Settings
{
    public class ModbusRTUSettings : SettingsRoot<ModbusRTUSettings>
    {
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromMilliseconds(1000);

        public TimeSpan WriteTimeout { get; set; } = TimeSpan.FromMilliseconds(1000);
    }
}
