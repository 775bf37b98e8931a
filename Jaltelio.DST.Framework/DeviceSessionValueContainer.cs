/*
 * Groups the recorded values of one session element together with the element's name and its value
 * type.
 */
namespace Jaltelio.DST.Framework
{
    public class DeviceSessionValueContainer
    {
        public DeviceSessionValueContainer(string elementName, DeviceElementValueType valueType, DeviceElementRecordedValue[] values)
        {
            this.ElementName = elementName;
            this.ValueType = valueType;
            this.Values = values;
        }

        public string ElementName { get; }
        public DeviceElementValueType ValueType { get; }
        public DeviceElementRecordedValue[] Values { get; }
    }
}
