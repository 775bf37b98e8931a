/*
 * Holds how a device element is simulated: a default value, an optional WriteValueAsyncDelay, and
 * a behavior. The behavior stays null when the contract has none, so callers must check for it.
 */
using System;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementSimulationDefinition
    {
        public DeviceElementSimulationDefinition(DeviceElementSimulationDefinitionContract contract)
        {
            DefaultValue = contract.DefaultValue;
            WriteValueAsyncDelay = contract.WriteValueAsyncDelay;

            if (contract.Behavior != null)
            {
                Behavior = new DeviceElementSimulationBehavior(contract.Behavior);
            }
        }

        public object DefaultValue { get; }
        public DeviceElementSimulationBehavior Behavior { get; }
        public TimeSpan? WriteValueAsyncDelay { get; }
    }
}
