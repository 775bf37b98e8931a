/*
 * Describes a device sequence as JSON-bound contracts. A sequence has its own conditions and a
 * list of steps. Each step can carry conditions, element setters, delays before and after, log
 * messages, verifications with error messages, and raw events and operations.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Framework.Contracts
{
    public class DeviceSequenceDefinitionContract
    {
        public string Id { get; set; }
        public DeviceElementConditionContract[] Conditions { get; set; }
        public DeviceSequenceStepDefinitionContract[] Steps { get; set; }

        public bool OverrideExclusiveMode { get; set; }
    }

    public class DeviceSequenceStepDefinitionContract
    {
        public string Name { get; set; }

        public DeviceElementConditionContract[] Conditions { get; set; }

        public DeviceElementSetterDefinitionContract[] Set { get; set; }

        /// <summary>
        /// Nullable, so an absent delay stays null rather than becoming zero.
        /// </summary>
        public TimeSpan? PreDelay { get; set; }

        public TimeSpan? PostDelay { get; set; }

        public string PreLogMessage { get; set; }

        public string PostLogMessage { get; set; }

        public DeviceSequenceVerificiationContract[] Verify { get; set; }

        public bool OverrideExclusiveMode { get; set; }

        /// <summary>
        /// Kept as raw JTokens, so entries of any JSON shape pass through unparsed.
        /// </summary>
        public JToken[] Events { get; set; }

        public JToken[] Operations { get; set; }
    }

    public class DeviceElementSetterDefinitionContract
    {
        public string Element { get; set; }
        public DeviceElementPropertyContract Value { get; set; }
        /// <summary>
        /// Nullable, so a setter can leave this unspecified instead of false.
        /// </summary>
        public bool? ForceUpdate { get; set; }
    }

    public class DeviceSequenceVerificiationContract
    {
        public string Name { get; set; }
        public string ErrorMessage { get; set; }

        public DeviceElementConditionContract[] Conditions { get; set; }
    }
}
