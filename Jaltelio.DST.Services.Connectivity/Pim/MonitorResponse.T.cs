/*
 * Wraps a value of type T with a MonitorResponseType. The private constructor leaves the three
 * factories as the only way to build one, so each instance starts as Success, Pending or Error;
 * Pending and Error may omit the value, leaving default(T).
 */
namespace Jaltelio.DST.Services.Connectivity.Pim {
    internal class MonitorResponse<T>
    {
        private MonitorResponse(T value, MonitorResponseType monitorResponseType)
        {
            Value = value;
            MonitorResponseType = monitorResponseType;
        }

        public static MonitorResponse<T> Completed(T value)
        {
            // Completed maps to the Success type.
            return new MonitorResponse<T>(value, MonitorResponseType.Success);
        }

        public static MonitorResponse<T> Pending(T value = default)
        {
            return new MonitorResponse<T>(value, MonitorResponseType.Pending);
        }

        public static MonitorResponse<T> Error(T value = default)
        {
            return new MonitorResponse<T>(value, MonitorResponseType.Error);
        }

        public T Value { get; set; }

        public MonitorResponseType MonitorResponseType { get; set; }
    }
}
