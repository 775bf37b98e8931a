namespace Jaltelio.DST.Services.Connectivity
{
    using System.Threading;
    using System.Threading.Tasks;

    using Framework;
    using Framework.Contracts;

    /// <summary>
    /// Opens device connections. A failure shows up as a faulted task rather than a synchronous
    /// throw, so callers must await it to see the error.
    /// </summary>
    public interface IConnectionServices
    {
        /// <summary>
        /// Asynchronously tries to connect to a device using the given method.
        /// </summary>
        /// <param name="product">Product of the device to connect to.</param>
        /// <param name="method">Method to use during connecting.</param>
        /// <param name="ct">Cancellation token to cancel connection process.</param>
        /// <returns>
        /// Task containing a Connection object on success.
        /// On failure, the task is faulted with one of the sub types of
        /// Jaltelio.DST.Services.Connectivity.ConnectionException listed below:
        ///     Jaltelio.DST.Services.Connectivity.ConnectionProfileNotFoundException
        /// Indicates that the profile of the device could not be found
        /// or could not be determined. This may indicate that the device is
        /// either not supported or not attached.
        /// </returns>
        Task<IConnection> ConnectAsync(
            IProduct product,
            ConnectionMethod method,
            CancellationToken ct = default);

        /// <summary>
        /// Builds the ConnectionMethod that ConnectAsync expects from its contract form.
        /// </summary>
        ConnectionMethod CreateConnectionMethod(ConnectionMethodContract connectionContractMethod);
    }
}
