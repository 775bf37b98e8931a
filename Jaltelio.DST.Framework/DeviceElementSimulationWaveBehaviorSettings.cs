/*
 * Copies wave simulation settings from the contract: a mode, a period, and the minimum and maximum
 * values. All are taken as given, with no check on their order or sign.
 */
using System;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementSimulationWaveBehaviorSettings
    {
        public DeviceElementSimulationWaveBehaviorSettings(DeviceElementSimulationWaveBehaviorSettingsContract contract)
        {
            Mode = contract.Mode;
            Period = contract.Period;
            MinValue = contract.MinValue;
            MaxValue = contract.MaxValue;
        }

        public DeviceElementSimulationWaveBehaviorMode Mode { get; }
        public TimeSpan Period { get; }
        public double MinValue { get; }
        public double MaxValue { get; }
    }
}
