/*
 * Device event built from a contract, copying the contract's target and its event name.
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Framework.Contracts;
    using Jaltelio.DST.Framework.Firmware;

    public class DeviceEvent : IDeviceEvent
    {
        public DeviceEvent(DeviceEventContract contract)
        {
            this.Target = contract.Target;
            this.EventName = contract.Event;
        }

        public DeviceEventTarget Target { get; }
        public string EventName { get; }
    }
}
