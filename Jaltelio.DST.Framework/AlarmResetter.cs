/*
 * Immutable resetter whose name and title are copied as-is from a contract, plus a device event
 * built by parsing the contract's JSON token into an event contract.
 */
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework
{
    public class AlarmResetter
    {
        public AlarmResetter(AlarmResetterContract contract)
        {
            Name = contract.Name;
            Title = contract.Title;
            Event = new DeviceEvent(DeviceEventContract.FromJToken(contract.Event));
        }

        public string Name { get; }

        public string Title { get; }

        public IDeviceEvent Event { get; }
    }
}
