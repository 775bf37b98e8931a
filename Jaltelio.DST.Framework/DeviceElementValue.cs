/*
 * Immutable pairing of an element name and its value.
 */
namespace Jaltelio.DST.Framework
{
    public class DeviceElementValue
    {
        public DeviceElementValue(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }
        public object Value { get; }

        /// <summary>
        /// A null value prints as the text "null", for example "Speed = null".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} = {1}", this.Name, this.Value ?? "null");
        }
    }
}
