/*
 * Central device service: it creates, generates, finds, connects and deletes devices grouped by
 * site, and raises events on creation, deletion, connection and disconnection. Several operations
 * come in pairs, one with a site id and one without it. Generation and version selection match a
 * product meta, bus, protocol and connection object to a product version. Separate members restart
 * a Pcm and check whether a Pcm is connected with dual cables.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Framework.Services
{
    public interface IDeviceServices
    {
        event EventHandler<DeviceEventArgs> DeviceCreated;
        event EventHandler<DeviceEventArgs> DeviceDeleted;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        
        /// <summary>
        /// The only difference from the next overload is the missing siteId.
        /// </summary>
        Task<IDevice> ConnectToDeviceAsync(IProduct product, string profileName, object connectionMethod, bool isPermanent);
        Task<IDevice> ConnectToDeviceAsync(IProduct product, string profileName, object connectionMethod, string siteId, bool isPermanent);
        /// <summary>
        /// Acts on every connected device at once and passes one reason for all of them.
        /// </summary>
        Task DisconnectAllConnectedDevicesAsync(DeviceDisconnectionReason reason);
        /// <summary>
        /// Synchronous and without a site parameter, unlike GetDevicesAsync.
        /// </summary>
        IEnumerable<IDevice> GetConnectedDevices();
        Task<IEnumerable<IDevice>> GetDevicesAsync(string siteId);
        Task<IDevice> GetDeviceAsync(string siteId, string deviceId);
        /// <summary>
        /// Follows the Try pattern, but the out parameter comes first, so a call looks like
        /// TryGetExistingDevice(out var d, id). A false result means the out value should not be
        /// used.
        /// </summary>
        bool TryGetExistingDevice(out IDevice device, string deviceId);
        Task<IDevice> FindDeviceWithSerialNumberAsync(string serialNumber);
        /// <summary>
        /// connection is typed object, so the caller chooses the concrete connection settings type;
        /// isAnonymous and isPermanent are independent flags.
        /// </summary>
        Task<IDevice> CreateDeviceAsync(string name, string serialNumber, object connection, bool isAnonymous, IProduct product, bool isPermanent);
        Task<IDevice> CreateDeviceAsync(string siteId, string name, string serialNumber, object connection, bool isAnonymous, IProduct product, bool isPermanent);
        /// <summary>
        /// Takes a product meta rather than a product, leaving the choice of version to the
        /// service; the token lets a caller cancel generation.
        /// </summary>
        Task<IDevice> GenerateDeviceAsync(IProductMeta selectedProductMeta, BusType bus, ProtocolType protocol, object connection, CancellationToken cancellationToken);
        Task<IDevice> GenerateDeviceAsync(IProductMeta selectedProductMeta, BusType bus, ProtocolType protocol, object connection, string siteId, CancellationToken cancellationToken);
        /// <summary>
        /// Uses a product version the caller has already chosen instead of matching one from a
        /// meta.
        /// </summary>
        Task<IDevice> GenerateDeviceWithSpecificProductSupportVersion(IProduct productSupportVersion, object connectionMethod, CancellationToken cancellationToken);
        Task<IDevice> GenerateDeviceWithSpecificProductSupportVersion(IProduct productSupportVersion, object connectionMethod, string siteId, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a plain Task rather than a bool, so the result does not tell the caller whether
        /// a connection was made.
        /// </summary>
        Task ConnectDeviceIfConnectionIsCompatible(IDevice device, object connection);
        Task<IProduct> GetCompatibleProductVersion(IProductMeta selectedProductMeta, BusType bus, ProtocolType protocol, object connection, string selectedSite);
        Task DeleteDeviceAsync(string siteId, string deviceId);
        Task DeleteAllDevicesAsync();
        void OpenDeviceFolderInFileExplorer(IDevice device);
        /// <summary>
        /// Unlike GetCompatibleProductVersion, this takes no bus, protocol or site.
        /// </summary>
        Task<IProduct> FindMostCompatibleVersion(IProductMeta productMeta, object connectionMethod);
        /// <summary>
        /// Takes only a name, so the operation it returns still needs a device through
        /// IDeviceOperation.InitializeAsync before InvokeAsync.
        /// </summary>
        IDeviceOperation CreateOperation(string operationName);
        bool IsPcmConnectedWithDualCables(IDevice device);
        /// <summary>
        /// Takes a product support version string and answers whether the Pcm dual-cable warning
        /// applies to it.
        /// </summary>
        bool ProductSupportVersionCheckPcmDualWarning(string productSupportVersion);
        /// <summary>
        /// Parameter order differs from GenerateDeviceAsync, because connection comes before
        /// protocol and bus; named arguments avoid mixing them up. The token defaults to none.
        /// </summary>
        Task RestartPcm(string selectedProduct, object connection, ProtocolType protocol, BusType bus, CancellationToken cancellationToken = default);
        Task RestartPcm(string selectedProduct, object connection, string selectedSite, ProtocolType protocol, BusType bus, CancellationToken cancellationToken = default);
    }
}
