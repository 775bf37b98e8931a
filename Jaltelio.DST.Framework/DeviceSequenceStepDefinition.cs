/*
 * Turns one step contract into its framework form, linked back to its owning sequence. The step
 * carries optional pre and post delays and log messages, plus arrays of conditions, setters,
 * verifications, events and operation invocations built from the contract's lists. Events and
 * operations arrive as JSON tokens, which FromJToken converts to contracts before they are
 * wrapped. Events are exposed only through the IDeviceEvent interface.
 */
using System;
using System.Linq;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Framework
{
    public class DeviceSequenceStepDefinition : ILoggable
    {
        public DeviceSequenceStepDefinition(DeviceSequenceDefinition sequenceDefinition, DeviceSequenceStepDefinitionContract contract)
        {
            SequenceDefinition = sequenceDefinition;
            Name = contract.Name;
            PreDelay = contract.PreDelay;
            PostDelay = contract.PostDelay;
            PreLogMessage = contract.PreLogMessage;
            PostLogMessage = contract.PostLogMessage;
            Conditions = contract.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();
            Setters = contract.Set.OrEmpty().Select(c => new DeviceElementSetterDefinition(c)).ToArray();
            Verifications = contract.Verify.OrEmpty().Select(c => new DeviceSequenceVerificiation(c)).ToArray();
            // Cast makes the array's element type IDeviceEvent rather than DeviceEvent.
            Events = contract.Events.OrEmpty().Select(c => new DeviceEvent(DeviceEventContract.FromJToken(c))).Cast<IDeviceEvent>().ToArray();
            Operations = contract.Operations.OrEmpty().Select(c => new DeviceSequenceOperationInvocation(DeviceSequenceOperationInvocationContract.FromJToken(c))).ToArray();
            OverrideExclusiveMode = contract.OverrideExclusiveMode;
        }

        public DeviceSequenceDefinition SequenceDefinition { get; }
        public string Name { get; }
        public DeviceElementCondition[] Conditions { get; }
        public DeviceElementSetterDefinition[] Setters { get; }
        public TimeSpan? PreDelay { get; }
        public TimeSpan? PostDelay { get; }
        public string PreLogMessage { get; }
        public string PostLogMessage { get; }
        public DeviceSequenceVerificiation[] Verifications { get; }
        public bool OverrideExclusiveMode { get; }
        public IDeviceEvent[] Events { get; }
        public DeviceSequenceOperationInvocation[] Operations { get; }
    }
}
