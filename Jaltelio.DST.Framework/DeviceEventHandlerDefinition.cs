/*
 * Pairs an event name with a sequence name, both copied unchanged from the contract. Neither is
 * resolved or checked here.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceEventHandlerDefinition
    {
        public DeviceEventHandlerDefinition(DeviceEventHandlerDefinitionContract contract)
        {
            EventName = contract.Event;
            SequenceName = contract.Sequence;
        }

        public string EventName { get; }
        public string SequenceName { get; }
    }
}
