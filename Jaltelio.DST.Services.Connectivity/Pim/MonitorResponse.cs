/*
 * Valueless counterpart of MonitorResponse<T> that carries only a MonitorResponseType. It is
 * created through the factories, and Completed yields Success.
 */
namespace Jaltelio.DST.Services.Connectivity.Pim {
    internal class MonitorResponse
    {
        private MonitorResponse(MonitorResponseType monitorResponseType)
        {
            MonitorResponseType = monitorResponseType;
        }

        public static MonitorResponse Completed()
        {
            return new MonitorResponse(MonitorResponseType.Success);
        }

        public static MonitorResponse Pending()
        {
            return new MonitorResponse(MonitorResponseType.Pending);
        }

        public static MonitorResponse Error()
        {
            return new MonitorResponse(MonitorResponseType.Error);
        }

        /// <summary>
        /// This has a public setter, so a shared instance's type can be changed after creation.
        /// </summary>
        public MonitorResponseType MonitorResponseType { get; set; }
    }
}
