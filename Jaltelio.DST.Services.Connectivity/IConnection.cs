using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;

using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Services.Connectivity
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Framework.Domain.Logs;

    /// <summary>
    /// Returned by ConnectionServices.ConnectAsync after setup and connect have both run.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Information profile of a device.
        /// </summary>
        /// <accessKind>read</accessKind>
        /// <valueRange min="null" max="null" />
        Profile Profile { get; }

        /// <summary>
        /// Method used to connect to a device.
        /// </summary>
        /// <accessKind>read</accessKind>
        /// <valueRange min="null" max="null" />
        ConnectionMethod Method { get; }

        /// <summary>
        /// Determines if the connection is still valid and values can be read
        /// or modified.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Serial number of the connected device.
        /// </summary>
        string SerialNumber { get; }

        bool IsAdapterConnection { get; }

        /// <summary>
        /// Raised when the connection is lost.
        /// </summary>
        event AsyncEventHandler<ConnectionDisconnectedEventArgs> Disconnected;

        ConnectionContract ToContract();

        /// <summary>
        /// Disconnects the connection.
        /// </summary>
        Task DisconnectAsync(DeviceDisconnectionReason reason);

        /// <summary>
        /// Disconnects the connection without specifying a reason.
        /// </summary>
        Task DisconnectAsync();

        /// <summary>
        /// Asynchronously writes the values given by <paramref name="values"/>
        /// to the connected device.
        /// </summary>
        /// <param name="values">
        /// An array containing all values that are to be written onto the device.
        /// Make sure that your array only contains values <b>once</b>. Duplication
        /// might lead to unexpected results.
        /// </param>
        /// <returns>
        /// A dictionary containing the names of all successfully written DE and
        /// whether they need to be verified.
        /// </returns>
        Task<Dictionary<string, bool>> WriteAsync(DeviceElementValue[] values);

        /// <summary>
        /// ModbusConnection.OnReadAsync leaves out names that are not in the profile and returns
        /// values in register address order, not request order.
        /// </summary>
        Task<DeviceElementValue[]> ReadAsync(IEnumerable<string> deviceElementNames);

        /// <summary>
        /// For Modbus, the dump covers every profile element and is keyed by 16-bit register
        /// address.
        /// </summary>
        Task<DeviceDump> CreateDumpAsync();

        /// <summary>
        /// For Modbus, the definition must be a ModbusDeviceRawDumpDefinition, or the cast throws.
        /// Registers that read back empty are left out.
        /// </summary>
        Task<JObject> ReadRawDumpContentAsync(IDeviceRawDumpDefinition rawDumpDefinition);

        /// <summary>
        /// For Modbus, holding registers are written before relays, one register per request.
        /// </summary>
        Task WriteRawDumpContentAsync(JObject content);

        Task<string> GetSoftwareVersionAsync();

        IEnumerable<LogItem> GetLogs(string logId, LogColumn[] columns);

        Task<string> ReloadSerialNumber();
    }
}
