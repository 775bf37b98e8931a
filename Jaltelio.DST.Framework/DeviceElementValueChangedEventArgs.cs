/*
 * Event data for a device element value change, carrying the previous value and the new value.
 */
namespace Jaltelio.DST.Framework
{
    using System;

    public class DeviceElementValueChangedEventArgs : EventArgs
    {
        public DeviceElementValueChangedEventArgs(object oldValue, object newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }
}
