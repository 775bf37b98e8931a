/*
 * Keeps an in-memory registry of devices keyed by a generated id and drives each device's
 * connection lifecycle: open a connection, wrap it in a registered Device, check the product's
 * compatibility conditions, and disconnect and delete the device again when a check fails or
 * cancellation is requested. Version discovery builds a product for each non-"Default" support
 * version in turn, connects, and evaluates the conditions one at a time, falling back to "Default"
 * last. Creation and deletion attach and detach the device's Connected/Disconnected handlers,
 * raise this service's events and queue automation events in the "global" context. After a primary
 * device connects, the adapter products listed on its product are connected through that same
 * connection. Operation factories are collected once at initialization and looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Connectivity.Modbus;
using Jaltelio.DST.Utilities;

#nullable enable

namespace Jaltelio.DST.Services.Domain.Services
{
    /// <summary>
    /// Registered as a singleton, so every consumer shares the same device registry, operation
    /// factory map and referenced-condition list held in the fields below.
    /// </summary>
    [Export(typeof(IDeviceServices), AsSelf = true, LifeStyle = ComponentLifeStyle.Singleton)]
    [SuppressMessage("ReSharper", "ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator")]
    internal class DeviceServices : IDeviceServices, ILoggable
    {
        /// <summary>
        /// Raised by CreateDeviceAsync only after the device is in the registry and its
        /// Connected/Disconnected handlers are attached.
        /// </summary>
        public event EventHandler<DeviceEventArgs>? DeviceCreated;

        /// <summary>
        /// Raised by DeleteDeviceAsync after the device has left the registry and its handlers are
        /// detached, but before it is disposed, so subscribers can still read its properties.
        /// </summary>
        public event EventHandler<DeviceEventArgs>? DeviceDeleted;

        /// <summary>
        /// Forwarded from a registered device's own Connected event through HandleDeviceConnected;
        /// once a device is deleted, its events no longer reach this event.
        /// </summary>
        public event EventHandler<DeviceEventArgs>? DeviceConnected;

        /// <summary>
        /// Forwarded from a registered device's Disconnected event through
        /// HandleDeviceDisconnected, so it fires only while the device is still registered.
        /// </summary>
        public event EventHandler<DeviceEventArgs>? DeviceDisconnected;

        /// <summary>
        /// Registry keyed by the id from UniqueIdHelper, not by serial number. Temporary devices
        /// created during compatibility checks also pass through it briefly, which raises
        /// DeviceCreated and DeviceDeleted for them.
        /// </summary>
        private readonly Dictionary<string, Device> _devicesById = new Dictionary<string, Device>();

        /// <summary>
        /// Filled once by Initialize. When two factories share an OperationName, the first one wins
        /// and the later one is only logged.
        /// </summary>
        private readonly Dictionary<string, IDeviceOperationFactory> _operationFactoriesByName =
            new Dictionary<string, IDeviceOperationFactory>();

        /// <summary>
        /// Collects every condition with Target "Adapter" met while checking a product's
        /// compatibility. In this class it is only appended to, so checking the same product twice
        /// adds its adapter conditions twice.
        /// </summary>
        private readonly List<DeviceElementCondition> _referencedDeviceElementConditions =
            new List<DeviceElementCondition>();

        /// <summary>
        /// Injected by the container because of the Required import; the null! initializer only
        /// satisfies nullable analysis until injection has happened.
        /// </summary>
        [Import(Required = true)] private readonly IEventLogServices _eventLogServices = null!;

        [Import(Required = true)] private readonly ILanguageServices _languageServices = null!;

        [Import(Required = true)] private readonly IConnectionServices _connectionServices = null!;

        [Import(Required = true)] private readonly ISiteServices _siteServices = null!;

        [Import(Required = true)] private readonly IStorageServices _storageServices = null!;

        [Import(Required = true)] private readonly IProductServices _productServices = null!;

        [Import(Required = true)] private readonly IProfileServices _profileServices = null!;

        /// <summary>
        /// Nested composition factory, so each Create call yields a Device composed by the
        /// container with its own imports.
        /// </summary>
        [Import(Required = true)] private readonly DeviceFactory _deviceFactory = null!;

        [Import(Required = true)] private readonly IAutomationServices _automationServices = null!;

        /// <summary>
        /// Called by the container with every exported IDeviceOperationFactory. For example, with
        /// two factories both named "x", TryAdd stores the first one and the second only produces
        /// the error log below.
        /// </summary>
        [Initialize]
        private void Initialize(IDeviceOperationFactory[] operationFactories)
        {
            foreach (IDeviceOperationFactory operationFactory in operationFactories)
            {
                if (!_operationFactoriesByName.TryAdd(operationFactory.OperationName, operationFactory))
                {
                    this.LogError("Found multiple device operations named: \"" + operationFactory.OperationName +
                                  "\".");
                }
            }
        }

        /// <summary>
        /// Explicit interface members forward to the public overloads, which return the concrete
        /// Device type that other methods in this class work with.
        /// </summary>
        async Task<IDevice> IDeviceServices.ConnectToDeviceAsync(IProduct product, string profileName, object connectionMethod,
            string siteId, bool isPermanent)
        {
            return await ConnectToDeviceAsync(product, profileName, connectionMethod, siteId, isPermanent);
        }

        async Task<IDevice> IDeviceServices.ConnectToDeviceAsync(IProduct product, string profileName,
            object connectionMethod, bool isPermanent)
        {
            return await ConnectToDeviceAsync(product, profileName, connectionMethod, isPermanent);
        }

        /// <summary>
        /// Passes a null site id. CreateDeviceAsync then substitutes _siteServices.DefaultSiteId,
        /// and ConnectAdaptersAsync forwards the same null to each adapter connection.
        /// </summary>
        public async Task<Device> ConnectToDeviceAsync(IProduct product, string profileName, object connectionMethod, bool isPermanent,
            CancellationToken ct = default)
        {
            return await ConnectToDeviceAsync(product, profileName, connectionMethod, null!, isPermanent, ct);
        }

        /// <summary>
        /// Throws InvalidCastException if method is not a ConnectionMethod. Order matters: connect,
        /// register the device, bind the connection, then connect adapters. Each cancellation check
        /// undoes the steps already taken before it throws, so a cancelled call leaves neither an
        /// open connection nor a registered device.
        /// </summary>
        public async Task<Device> ConnectToDeviceAsync(IProduct product, string profileName, object method, string siteId,
            bool isPermanent, CancellationToken ct = default)
        {
            ConnectionMethod connectionMethod = (ConnectionMethod)method;
            // Built before the try block so the catch can fill in failure details and write the
            // event log item.
            DeviceConnectionEventLogItemType.Content eventLogItemContent =
                CreateConnectionEventLogItemContent<DeviceConnectionEventLogItemType.Content>(profileName,
                    connectionMethod);

            try
            {
                IConnection connection = await ConnectAsync(product, connectionMethod, ct);

                // The connection is already open at this point, so it is closed first and then
                // OperationCanceledException is thrown, instead of leaving the connection open.
                if (ct.IsCancellationRequested)
                {
                    await connection.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
                    ct.ThrowIfCancellationRequested();
                }
                // The connection's serial number serves as both the device name and its serial
                // number. The device is created as anonymous, and a null siteId falls back to the
                // default site.
                Device device =
                    await CreateDeviceAsync(siteId ?? _siteServices.DefaultSiteId, connection.SerialNumber,
                        connection.SerialNumber, connection, true, product, isPermanent);
                // By now the device is also registered, so cancellation here removes it from the
                // registry as well as closing the connection.
                if (ct.IsCancellationRequested)
                {
                    await connection.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
                    await DeleteDeviceAsync(device.SiteId, device.Id);
                    ct.ThrowIfCancellationRequested();
                }
                // The connection is bound only after the device is in the registry and its
                // handlers are attached, so Connected/Disconnected events raised while binding
                // reach this service.
                await device.UseConnectionAsync(connection);
                // Adapters are tried only after the primary device is bound, because each
                // AdapterConnectionMethod routes through the primary connection.
                await ConnectAdaptersAsync(product, connection, siteId, isPermanent);

                return device;
            }
            catch (DeviceConnectionFailedException ex)
            {
                // Only DeviceConnectionFailedException produces a failure event log item.
                // Cancellation and other exceptions propagate without one, and throw; rethrows
                // with the original stack.
                eventLogItemContent.Failure = ex.Failure;
                eventLogItemContent.SerialNumber = ex.SerialNumber;
                await _eventLogServices.CreateItemAsync("device-connection",
                    _languageServices.GetString("FailedToConnectToDevice"), DateTime.UtcNow,
                    null!, eventLogItemContent, null!, null!, null!);
                throw;
            }
        }

        /// <summary>
        /// Connects the adapters the product is used with (a PCM on its line) through the device's connection, where one answers.
        /// </summary>
        private async Task ConnectAdaptersAsync(IProduct product, IConnection primaryConnection, string siteId, bool isPermanent)
        {
            // An empty AdapterProductIds list makes this a no-op. Each adapter product is built
            // with the "Default" version on the primary connection's bus and protocol, and its
            // profile is then looked up by that product's version.
            foreach (string adapterProductId in product.AdapterProductIds)
            {
                IProduct adapterProduct = await _productServices.CreateProduct(_productServices.GetProductMeta(adapterProductId),
                    primaryConnection.Profile.Bus, primaryConnection.Profile.Protocol, "Default");
                Profile profile = await _profileServices.GetProfileByVersionAsync(adapterProductId, adapterProduct.Version);
                // IsSimulated is copied from the primary method, so a simulated primary connection
                // produces simulated adapter connections.
                AdapterConnectionMethod method = new AdapterConnectionMethod
                {
                    PrimaryConnection = primaryConnection,
                    IsSimulated = primaryConnection.Method.IsSimulated,
                    BusType = profile.Bus,
                    Protocol = profile.Protocol
                };

                try
                {
                    // Connecting an adapter goes back through ConnectToDeviceAsync, which in turn
                    // connects that adapter product's own adapters. The adapter device is then
                    // brought up through GetConnectedCompatibleDevice without evaluating any
                    // compatibility conditions.
                    await GetConnectedCompatibleDevice(await ConnectToDeviceAsync(adapterProduct, profile.Name, method, siteId, isPermanent));
                }
                catch (DeviceConnectionFailedException ex)
                {
                    // A failed adapter is logged at info level and the loop moves on to the next
                    // adapter id. Any other exception type aborts the whole primary connect.
                    this.LogInfo("No " + adapterProduct.Meta.Title + " answers through the connection: " + ex.Failure + ".");
                }
            }
        }

        /// <summary>
        /// Adapter connections are excluded from this loop. The devices are copied to an array
        /// first, so the loop never enumerates the live dictionary while it awaits disconnects
        /// whose Disconnected subscribers may delete devices.
        /// </summary>
        public async Task DisconnectAllConnectedDevicesAsync(DeviceDisconnectionReason reason)
        {
            Device[] devices =
                _devicesById.Values.Where(d => d.IsConnected && !d.Connection.IsAdapterConnection).ToArray();
            foreach (Device device in devices)
            {
                await device.DisconnectAsync(reason);
            }
        }

        /// <summary>
        /// Returns an array snapshot of connected devices across all sites, so later registry
        /// changes do not affect what the caller holds.
        /// </summary>
        public IEnumerable<IDevice> GetConnectedDevices()
        {
            return _devicesById.Values.Where(d => d.IsConnected).ToArray();
        }

        /// <summary>
        /// Binds the connection first, then re-runs the compatibility conditions unless the device
        /// is on a simulator. On failure the connection is closed and NoLongerCompatible is thrown,
        /// but the device stays in the registry.
        /// </summary>
        public async Task ConnectDeviceIfConnectionIsCompatible(IDevice d, object c)
        {
            Device device = (Device)d;
            Connection connection = (Connection)c;
            await device.UseConnectionAsync(connection);
            if (device.IsConnectedToSimulator)
            {
                return;
            }

            if (!await EvaluateDeviceWithConditions(device, connection))
            {
                await connection.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
                this.LogError("The device " + device.Product.Meta.Title + " is no longer compatible with product support version " + device.Product.Version +
                              ". Remove the device and reconnect.");
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.NoLongerCompatible)
                {
                    SerialNumber = connection.SerialNumber,
                    IsAdapter = connection.IsAdapterConnection
                };
            }
        }

        /// <summary>
        /// Filters by site and includes disconnected devices, unlike the parameterless
        /// GetDevicesAsync, which returns only connected devices from every site.
        /// </summary>
        async Task<IEnumerable<IDevice>> IDeviceServices.GetDevicesAsync(string siteId)
        {
            return _devicesById.Values.Where(d => d.SiteId == siteId).ToArray();
        }

        public async Task<IEnumerable<Device>> GetDevicesAsync()
        {
            List<Device> devices = new List<Device>();
            foreach (IDevice device in GetConnectedDevices())
            {
                devices.Add((Device)device);
            }

            return devices;
        }

        #region Initial connect of device to determine product support version

        /// <summary>
        /// Tries versions in the order GetAllVersionsSorted returns them and stops at the first
        /// compatible one. Each attempt opens and closes a real connection. An empty version list,
        /// or one with no compatible version, ends in ConnectivityException.
        /// </summary>
        public async Task<IProduct> FindMostCompatibleVersion(IProductMeta productMeta, object connectionMethod)
        {
            IEnumerable<IProductVersion> allVersions = await _productServices.GetAllVersionsSorted(productMeta);
            ConnectionMethod chosenConnectionMethod = (ConnectionMethod)connectionMethod;

            foreach (IProductVersion supportVersion in allVersions)
            {
                IProduct product = await _productServices.CreateProduct(productMeta, supportVersion.Name);
                if (await IsProductCompatibleWithConnection(product, chosenConnectionMethod))
                {
                    //Exit and return
                    this.LogInfo("Most compatible product support version for " + productMeta.Title + " is " +
                                 product.Version);
                    return product;
                }
            }

            throw new ConnectivityException("No compatible product versions for the device found.");
        }

        private async Task<bool> IsProductCompatibleWithConnection(IProduct product,
            ConnectionMethod connectionMethod)
        {
            // The profile for this version, bus and protocol is loaded before connecting, so the
            // connection and the device's conditions use the profile that matches the version
            // under test.
            await _profileServices.LoadProfileAsync(product.Meta, product.Version, connectionMethod.BusType,
                connectionMethod.Protocol);
            IConnection tempConnection = await ConnectAsync(product, connectionMethod);

            // This overload takes a name, not a site: the throwaway device is named "temp", placed
            // in the default site, and not marked anonymous or permanent. While it exists it is
            // visible in the registry.
            Device tempDevice =
                await CreateDeviceAsync("temp", tempConnection.SerialNumber, tempConnection, false, product, false);

            bool isCompatible = await EvaluateDeviceWithConditions(tempDevice, tempConnection);

            // The connection is closed before the device is deleted, which matches the order used
            // in RemoveIncompatibleDevice.
            await tempConnection.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
            await DeleteDeviceAsync(tempDevice.SiteId, tempDevice.Id);

            return isCompatible;
        }

        /// <summary>
        /// Walks the conditions in order. Each condition is pushed, checked and popped on success,
        /// so the stack holds only the current condition when EvaluateConditions runs. Example, on
        /// a non-adapter device with an adapter and conditions [A device, B Adapter, C device]: A
        /// is refreshed and evaluated alone; for B, the adapter is refreshed and the full adapter
        /// set evaluated on it; C works like A. The first failure returns false, and an empty list
        /// returns true. Only an explicit true counts as a pass.
        /// </summary>
        private async Task<bool> EvaluateDeviceWithConditions(Device tempDevice, IConnection tempConnection)
        {
            IEnumerable<DeviceElementCondition> conditions = tempDevice.Product.CompatibilityConditions;
            DeviceElementCondition[] adapterDeviceConditions = conditions.Where((c) => c.Target == "Adapter")
                .OrEmpty().ToArray();

            // Adapter conditions are recorded here even when the device later fails, so
            // GetReferencedDeviceElementConditions also sees conditions from rejected versions.
            if (!adapterDeviceConditions.IsEmpty())
            {
                for (int index = 0; index < adapterDeviceConditions.Length; index++)
                {
                    _referencedDeviceElementConditions.Add(adapterDeviceConditions[index]);
                }
            }

            Stack<DeviceElementCondition> deviceConditions = new Stack<DeviceElementCondition>();
            foreach (DeviceElementCondition current in conditions)
            {
                deviceConditions.Push(current);
                if (!tempDevice.IsAdapter && tempDevice.AdapterDevice != null && current.Target == "Adapter")
                {
                    // Only the current condition's value is refreshed on the adapter, but the
                    // whole adapter condition set is evaluated against it.
                    await tempDevice.AdapterDevice.UpdateVersionConditionValuesAsync(current);
                    if (tempDevice.AdapterDevice.EvaluateConditions(adapterDeviceConditions) == true)
                    {
                        deviceConditions.Pop();
                        continue;
                    }

                    return false;
                }

                // This branch is reached for an Adapter-target condition on a device with no
                // adapter device, which cannot be satisfied.
                if (current.Target == "Adapter" && tempDevice.AdapterDevice == null)
                {
                    return false;
                }

                await tempDevice.UpdateVersionConditionValuesAsync(current);
                if (tempDevice.EvaluateConditions(deviceConditions) == true)
                {
                    deviceConditions.Pop();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false only when the device is neither an adapter nor linked to one. For anything
        /// else it reads the cable state from the adapter side. GetNumberOfConnectedUsbCables
        /// contains no await, so its task is already complete and .Result does not wait. A missing
        /// "USBCable" element surfaces as an AggregateException.
        /// </summary>
        public bool IsPcmConnectedWithDualCables(IDevice device)
        {
            if (!device.IsAdapter && device.AdapterDevice == null)
            {
                return false;
            }

            object cableState = device.IsAdapter
                ? GetNumberOfConnectedUsbCables(device).Result
                : GetNumberOfConnectedUsbCables(device.AdapterDevice).Result;
            // A value of 1 or 2 returns false and 3 returns true. Any other int, a non-int, or
            // null (the version check failed) falls through to the log below and returns true.
            if (cableState is int connectedCables)
            {
                switch (connectedCables)
                {
                    case 1:
                        this.LogDebug("PCM USB-1 connected to computer");
                        return false;
                    case 2:
                        this.LogDebug("PCM USB-2 connected to computer");
                        return false;
                    case 3:
                        this.LogDebug("Both PCM USB-cables connected to computer");
                        return true;
                }
            }

            this.LogDebug("Not applicable for PCM dual cable check");
            return true;
        }

        /// <summary>
        /// Parses the version string and compares its Number with 103. For example, Number 103
        /// gives true and 102 gives false.
        /// </summary>
        public bool ProductSupportVersionCheckPcmDualWarning(string productSupportVersion)
        {
            ProductVersion version = new ProductVersion(productSupportVersion);
            int minimumVersionNumber = 103;
            return version.Number >= minimumVersionNumber;
        }

        /// <summary>
        /// Returns the raw CurrentValue of the first element named "USBCable", or null when the
        /// version check fails. First throws InvalidOperationException if no such element exists.
        /// </summary>
        public async Task<object> GetNumberOfConnectedUsbCables(IDevice device)
        {
            if (ProductSupportVersionCheckPcmDualWarning(device.Product.Version))
            {
                return device.Elements.First(item => item.Name == "USBCable").CurrentValue;
            }

            return null!;
        }

        async Task<IDevice> IDeviceServices.GetDeviceAsync(string siteId, string deviceId)
        {
            return await GetDeviceAsync(siteId, deviceId);
        }

        /// <summary>
        /// siteId plays no part in the lookup, which is by id only. An unknown id returns null
        /// rather than throwing.
        /// </summary>
        public async Task<Device> GetDeviceAsync(string siteId, string deviceId)
        {
            return _devicesById.TryGetValue(deviceId, out Device result) ? result : null!;
        }

        /// <summary>
        /// Same id-only lookup as GetDeviceAsync, with device set to null when the result is false.
        /// </summary>
        public bool TryGetExistingDevice(out IDevice device, string deviceId)
        {
            if (_devicesById.TryGetValue(deviceId, out Device result))
            {
                device = result;
                return true;
            }

            device = null!;
            return false;
        }

        async Task<IDevice> IDeviceServices.FindDeviceWithSerialNumberAsync(string serialNumber)
        {
            return await FindDeviceWithSerialNumberAsync(serialNumber);
        }

        /// <summary>
        /// Searches only connected devices, because GetDevicesAsync filters on IsConnected. A
        /// disconnected device with a matching serial is not found, and if several devices match,
        /// the first in dictionary order is returned.
        /// </summary>
        public async Task<Device> FindDeviceWithSerialNumberAsync(string serialNumber)
        {
            Device device = (await GetDevicesAsync()).FirstOrDefault(d => { return d.SerialNumber == serialNumber; })!;

            return device is not null ? device : null!;
        }

        async Task<IDevice> IDeviceServices.CreateDeviceAsync(string name, string serialNumber, object connection,
            bool isAnonymous, IProduct product, bool isPermanent)
        {
            return await CreateDeviceAsync(name, serialNumber, connection, isAnonymous, product,
                isPermanent);
        }

        /// <summary>
        /// Passes a null site id, which the full overload replaces with the default site.
        /// </summary>
        private async Task<Device> CreateDeviceAsync(string name, string serialNumber, object connection,
            bool isAnonymous, IProduct product, bool isPermanent)
        {
            return await CreateDeviceAsync(null!, name, serialNumber, connection, isAnonymous, product, isPermanent);
        }

        async Task<IDevice> IDeviceServices.CreateDeviceAsync(string siteId, string name, string serialNumber,
            object connection, bool isAnonymous, IProduct product, bool isPermanent)
        {
            return await CreateDeviceAsync(siteId, name, serialNumber, connection, isAnonymous, product,
                isPermanent);
        }

        private async Task<Device> CreateDeviceAsync(string siteId, string name, string serialNumber,
            object connection,
            bool isAnonymous, IProduct product, bool isPermanent)
        {
            // Each call creates a new composed Device and a new unique id, so creating twice with
            // the same serial number gives two registry entries.
            Device device = _deviceFactory.Create();
            device.Create(product, UniqueIdHelper.NewString(), name, serialNumber, (Connection)connection,
                isAnonymous, siteId ?? _siteServices.DefaultSiteId, isPermanent);

            // Dictionary.Add throws on a duplicate key; the id was generated just above.
            _devicesById.Add(device.Id, device);

            // Handlers are attached before DeviceCreated is raised, so connection events raised by
            // subscribers reacting to creation are forwarded too.
            device.Connected += HandleDeviceConnected;
            device.Disconnected += HandleDeviceDisconnected;

            this.LogInfo("Device created: \"" + device.Name + "\" (" + device.Id + ").");
            DeviceCreated.Raise(this, new DeviceEventArgs(device));
            // When no "global" automation context exists, GetContext returns null, the
            // null-conditional skips the call, and no automation event is queued.
            _automationServices.GetContext("global")?.EnqueueEvent("device-created", device.ToContract());

            return device;
        }

        /// <summary>
        /// An unknown id is a silent no-op. The device is not disconnected here, which is why
        /// RemoveIncompatibleDevice disconnects first. Dispose comes last, after every
        /// notification, so subscribers never see a disposed device.
        /// </summary>
        public async Task DeleteDeviceAsync(string siteId, string deviceId)
        {
            Device device = await GetDeviceAsync(siteId, deviceId);
            if (device == null)
            {
                return;
            }

            _devicesById.Remove(deviceId);
            this.LogInfo("Device deleted: \"" + device.Name + "\" (" + device.Id + ").");

            device.Connected -= HandleDeviceConnected;
            device.Disconnected -= HandleDeviceDisconnected;

            DeviceDeleted.Raise(this, new DeviceEventArgs(device));

            _automationServices.GetContext("global")?.EnqueueEvent("device-deleted", deviceId);

            device.Dispose();
        }

        public async Task DeleteAllDevicesAsync()
        {
            // Copied to an array because DeleteDeviceAsync removes entries; removing while
            // enumerating the dictionary itself would throw InvalidOperationException.
            Device[] devices = _devicesById.Values.ToArray();
            foreach (Device device in devices)
            {
                await DeleteDeviceAsync(device.SiteId, device.Id);
            }
        }

        public void OpenDeviceFolderInFileExplorer(IDevice device)
        {
            _storageServices.OpenDeviceFolderInFileExplorer(device.SiteId, device.Id);
        }

        #endregion

        #region Operations

        /// <summary>
        /// An unknown operation name returns null instead of throwing. Each call asks the factory
        /// for a new operation.
        /// </summary>
        public IDeviceOperation CreateOperation(string operationName)
        {
            IDeviceOperationFactory operationFactory = _operationFactoriesByName.GetValueOrDefault(operationName);
            if (operationFactory == null)
            {
                return null!;
            }

            return operationFactory.Create();
        }

        #endregion

        #region Private methods

        private async Task<IConnection> ConnectAsync(IProduct product, ConnectionMethod connectionMethod,
            CancellationToken ct = default)
        {
            // The connection services may return null or a connection that is not connected; both
            // cases are turned into DeviceConnectionFailedException below.
            IConnection connection = await _connectionServices.ConnectAsync(product, connectionMethod, ct);

            if (ct.IsCancellationRequested)
            {
                // The connection may be null here, so the null-conditional call falls back to a
                // completed task before the cancellation is rethrown.
                await (connection?.DisconnectAsync(DeviceDisconnectionReason.Unexplained) ?? Task.CompletedTask);
                ct.ThrowIfCancellationRequested();
            }
            if (connection == null || !connection.IsConnected)
            {
                this.LogError("Unable to establish connection.");
                // IsAdapter comes from the method type here because there may be no connection to
                // ask.
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.Unknown)
                {
                    IsAdapter = (connectionMethod.Type == ConnectionMethodType.Adapter)
                };
            }

            // A connection without a serial number is closed before throwing, because callers use
            // the serial as the device name and for lookups.
            if (connection.SerialNumber == null)
            {
                await connection.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
                this.LogError("Unable to read serial number from device.");
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.NoSerialNumber)
                {
                    IsAdapter = connection.IsAdapterConnection
                };
            }

            return connection;
        }

        private async Task DisconnectAsync(Connection connection)
        {
            await connection.DisconnectAsync();
        }

        /// <summary>
        /// Fills the shared fields, then adds a serial or TCP block depending on the runtime type
        /// of the method. Other method types, such as AdapterConnectionMethod, get neither block.
        /// </summary>
        private TContent CreateConnectionEventLogItemContent<TContent>(string profileName,
            ConnectionMethod connectionMethod)
            where TContent : DeviceConnectionContent, new()
        {
            TContent content = new TContent
            {
                ProfileName = profileName,
                IsSimulated = connectionMethod.IsSimulated,
                SimulatorName = connectionMethod.SimulatorName
            };

            if (connectionMethod is SerialConnectionMethod serialConnectionMethod)
            {
                content.Serial = new DeviceConnectionContent.SerialContent
                {
                    Path = serialConnectionMethod.Path,
                    BaudRate = serialConnectionMethod.BaudRate,
                    Parity = serialConnectionMethod.Parity,
                    StopBits = serialConnectionMethod.StopBits
                };
            }

            if (connectionMethod is TCPConnectionMethod tcpConnectionMethod)
            {
                content.TCP = new DeviceConnectionContent.TCPContent
                {
                    IPAddress = tcpConnectionMethod.IPAddress,
                    Port = tcpConnectionMethod.Port
                };
            }

            return content;
        }

        /// <summary>
        /// Re-raises DeviceCreated with the sender cast to Device.
        /// </summary>
        private void HandleDeviceState(object? sender, EventArgs e)
        {
            DeviceCreated.Raise(this, new DeviceEventArgs((Device)sender!));
        }

        /// <summary>
        /// The sender cast holds because these handlers are attached only to Device instances in
        /// CreateDeviceAsync.
        /// </summary>
        private void HandleDeviceConnected(object? sender, EventArgs e)
        {
            DeviceConnected.Raise(this, new DeviceEventArgs((Device)sender!));
        }

        private void HandleDeviceDisconnected(object? sender, DeviceDisconnectedEventArgs e)
        {
            DeviceDisconnected.Raise(this, new DeviceEventArgs((Device)sender!));
        }

        #endregion

        #region Devices

        #region New methods

        /// <summary>
        /// Passes a null site, so devices go to the default site.
        /// </summary>
        public async Task<IDevice> GenerateDeviceAsync(IProductMeta selectedProductMeta, BusType bus,
            ProtocolType protocol, object connection, CancellationToken cancellationToken = default)
        {
            return await GenerateDeviceAsync(selectedProductMeta, bus, protocol, connection, null!, cancellationToken);
        }

        /// <summary>
        /// Requires an exact "Default" version, or throws UnableToLoadFullProductSupport. Every
        /// version containing "Default" is left out of the stack and tried in the order it pops.
        /// Example: ["Default","1.0","2.0"] tries both numbered versions, then "Default" only if
        /// each returned null. A connection exception from any attempt propagates and ends the
        /// search.
        /// </summary>
        public async Task<IDevice> GenerateDeviceAsync(IProductMeta selectedProductMeta, BusType bus,
            ProtocolType protocol,
            object connection, string selectedSite, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string[] versions = await _productServices.LoadVersionsAsync(selectedProductMeta);
            string? defaultVersion = versions.FirstOrDefault(v => v == "Default");
            if (defaultVersion == null)
            {
                throw new DeviceConnectionFailedException(DeviceConnectionFailure.UnableToLoadFullProductSupport);
            }

            Stack<string> versionsWithoutDefault = versions.Where((x) => !x.Contains("Default")).ToStack();
            while (!versionsWithoutDefault.IsEmpty())
            {
                cancellationToken.ThrowIfCancellationRequested();
                string version = versionsWithoutDefault.Pop();

                Device device = await GetDeviceWithCorrectProductSupportVersion(selectedProductMeta, bus, protocol,
                    connection, selectedSite, version, cancellationToken);
                if (device != null)
                {
                    return device;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            return await GetDeviceWithCorrectProductSupportVersion(selectedProductMeta, bus, protocol, connection,
                selectedSite, defaultVersion, cancellationToken) ?? throw new DeviceConnectionFailedException(DeviceConnectionFailure.NoLongerCompatible);
        }

        /// <summary>
        /// Connects a temporary, non-permanent PCM device using a fixed product key, profile and
        /// "Default" version, then sends it events by name and always ends by disconnecting and
        /// deleting it. An exception partway through skips that final removal.
        /// </summary>
        public async Task RestartPcm(string selectedProduct, object connection, ProtocolType protocol, BusType bus,
            CancellationToken cancellationToken = default)
        {
            string productKey = "pcm_001";
            string profileName = "PCM_001_modbus_rtu";
            string version = "Default";

            IProductMeta allPcm001 = _productServices.GetProductMeta(productKey);
            IProduct product = await _productServices.CreateProduct(allPcm001, bus, protocol, version);
            Device device = await ConnectToDeviceAsync(product, profileName, connection, false, cancellationToken);

            this.LogInfo("Connecting temporarily to PCM to restart PCM");
            await device.RaiseEventAsync("RestartPcm");

            if (selectedProduct == "sdp_c1")
            {
                // Requires the device's connection to be a ModbusConnection; otherwise the as-cast
                // yields null and the probe below throws NullReferenceException.
                ModbusConnection modbusConnection = (device.Connection as ModbusConnection)!;

                this.LogInfo("Changing to 9600 baudrate for PCM");
                await device.RaiseEventAsync("Set9600BaudRate");

                // The PCM is switched to 9600 first so the probe is made at that rate; the result
                // chooses between the two 19200 sequences below.
                bool sdpDetected =
                    await modbusConnection.IsRegisterValidAsync(248, ModbusRegisterType.Holding, 0);

                this.LogDebug(String.Format("Pareo responded on address {0}: {1}", 0, sdpDetected));
                if (sdpDetected)
                {
                    this.LogInfo("Changing to 19200 baudrate for Pareo");
                    await modbusConnection.WriteRawValueAsync(248, ModbusRegisterType.Holding, 5, 192);
                    this.LogInfo("Changing to 19200 baudrate for PCM");
                    await device.RaiseEventAsync("Set19200BaudRate");
                }
                else
                {
                    this.LogInfo("Changing to 19200 baudrate for PCM");
                    await device.RaiseEventAsync("RestartPcm");
                    await device.RaiseEventAsync("Set19200BaudRate");
                }
            }

            // Checked independently of the branch above, so it runs only for the "smart_fls" key.
            if (selectedProduct == "smart_fls")
            {
                await device.RaiseEventAsync("ConnectToSmartFls");
                this.LogInfo("Configuring PCM to connect to SmartFLS");
            }

            await RemoveIncompatibleDevice(device);
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and any change they
        /// make affects this service.
        /// </summary>
        public List<DeviceElementCondition> GetReferencedDeviceElementConditions()
        {
            return _referencedDeviceElementConditions;
        }

        /// <summary>
        /// Returns null after removing the device when any condition fails, so GenerateDeviceAsync
        /// can move on to the next version. Connecting registers the device and connects adapters
        /// before any condition is checked. The loop matches EvaluateDeviceWithConditions, except
        /// that adapter values are not refreshed before the adapter check.
        /// </summary>
        private async Task<Device> GetDeviceWithCorrectProductSupportVersion(IProductMeta selectedProductMeta,
            BusType bus, ProtocolType protocol, object connection, string selectedSite, string version,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            this.LogDebug("Checking compatibility with product version: " + version + " for product: " +
                          selectedProductMeta.Title);
            IProduct product = await _productServices.CreateProduct(selectedProductMeta, bus, protocol, version);

            cancellationToken.ThrowIfCancellationRequested();
            DeviceElementCondition[] adapterDeviceConditions = product.CompatibilityConditions
                .Where((c) => c.Target == "Adapter").OrEmpty().ToArray();

            if (!adapterDeviceConditions.IsEmpty())
            {
                for (int index = 0; index < adapterDeviceConditions.Length; index++)
                {
                    _referencedDeviceElementConditions.Add(adapterDeviceConditions[index]);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            Profile profile = await _profileServices.GetProfileByVersionAsync(selectedProductMeta.Id, version);

            this.LogInfo(string.Format("Latest version is \"{0}\"", product));
            cancellationToken.ThrowIfCancellationRequested();
            Device device =
                await ConnectToDeviceAsync(product, profile.Name, connection, selectedSite, false, cancellationToken);

            Stack<DeviceElementCondition> deviceConditions = new Stack<DeviceElementCondition>();
            foreach (DeviceElementCondition current in product.CompatibilityConditions)
            {
                // Cancellation during the loop removes the registered device before throwing, so
                // an abandoned check leaves no device behind.
                if (cancellationToken.IsCancellationRequested)
                {
                    await RemoveIncompatibleDevice(device);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                deviceConditions.Push(current);
                if (!device.IsAdapter && device.AdapterDevice != null && current.Target == "Adapter")
                {
                    if (device.AdapterDevice.EvaluateConditions(adapterDeviceConditions) == true)
                    {
                        deviceConditions.Pop();
                        continue;
                    }

                    await RemoveIncompatibleDevice(device);
                    return null!;
                }

                if (current.Target == "Adapter" && device.AdapterDevice == null)
                {
                    await RemoveIncompatibleDevice(device);
                    return null!;
                }

                await device.UpdateVersionConditionValuesAsync(current);
                if (device.EvaluateConditions(deviceConditions) == true)
                {
                    deviceConditions.Pop();
                }
                else
                {
                    await RemoveIncompatibleDevice(device);
                    return null!;
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                await RemoveIncompatibleDevice(device);
                cancellationToken.ThrowIfCancellationRequested();
            }
            // Snapshotted values are updated only for devices that are not connected as an
            // adapter.
            if (!device.IsConnectedAsAdapter)
            {
                await device.UpdateSnapshottedValuesAsync();
            }

            return await GetConnectedCompatibleDevice(device);
        }

        /// <summary>
        /// Order: the "did-connect" event, then scheduling setup, and RaiseConnected last, so
        /// connection listeners see a device whose scheduling is already in place.
        /// </summary>
        private async Task<Device> GetConnectedCompatibleDevice(Device device)
        {
            await device.RaiseEventAsync("did-connect");
            await device.SetupDeviceScheduling();
            this.LogInfo("Product support: " + device.Product.Version + " is compatible with connected device " +
                         device.ProductId + ".");
            device.RaiseConnected();
            return device;
        }

        /// <summary>
        /// Runs a full GenerateDeviceAsync only to learn which product version passes. The device
        /// is disconnected and deleted before returning, so only the IProduct remains.
        /// </summary>
        public async Task<IProduct> GetCompatibleProductVersion(IProductMeta selectedProductMeta, BusType bus,
            ProtocolType protocol, object connection, string selectedSite)
        {
            IDevice device = await GenerateDeviceAsync(selectedProductMeta, bus, protocol, connection);

            IProduct deviceVersion = device.Product;

            await RemoveIncompatibleDevice((Device)device);
            return deviceVersion;
        }

        /// <summary>
        /// Disconnecting before deleting means the Disconnected handler is still attached, so
        /// DeviceDisconnected fires for the device before DeviceDeleted.
        /// </summary>
        private async Task RemoveIncompatibleDevice(Device device)
        {
            this.LogDebug("Deleting device with version: " + device.Product.Version + " for product: " +
                          device.ProductId);
            await device.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
            await DeleteDeviceAsync(device.SiteId, device.Id);
        }

        #endregion

        #region Adapter methods

        /// <summary>
        /// Passes a null site, so the device goes to the default site.
        /// </summary>
        public async Task<IDevice> GenerateDeviceWithSpecificProductSupportVersion(IProduct productSupportVersion,
            object connectionMethod, CancellationToken cancellationToken = default)
        {
            return await GenerateDeviceWithSpecificProductSupportVersion(productSupportVersion, connectionMethod, null!,
                cancellationToken);
        }

        /// <summary>
        /// Uses the given version as is: the profile is loaded for the method's bus and protocol,
        /// and the device connects as permanent with no condition evaluation. Cancellation after
        /// connecting removes the device before throwing.
        /// </summary>
        public async Task<IDevice> GenerateDeviceWithSpecificProductSupportVersion(IProduct productSupportVersion,
            object connectionMethod, string siteId, CancellationToken ct = default)
        {
            ConnectionMethod method = (ConnectionMethod)connectionMethod;
            Profile profile = await _profileServices.LoadProfileAsync(productSupportVersion.Meta,
                productSupportVersion.Version, method.BusType, method.Protocol);

            ct.ThrowIfCancellationRequested();
            Device device = await ConnectToDeviceAsync(productSupportVersion, profile.Name, connectionMethod, siteId, true);

            if (ct.IsCancellationRequested)
            {
                await RemoveIncompatibleDevice(device);
                ct.ThrowIfCancellationRequested();
            }
            return await GetConnectedCompatibleDevice(device);
        }

        /// <summary>
        /// A failed connection throws from ConnectToDeviceAsync rather than returning false. A
        /// simulated adapter whose serial is found among connected devices stays connected.
        /// Otherwise the device is disconnected but stays in the registry, and true is returned
        /// either way.
        /// </summary>
        public async Task<bool> IsAdapterDeviceAsync(IProduct version, string profileName,
            AdapterConnectionMethod connectionMethod, string siteId, bool isPermanent)
        {
            Device device = await ConnectToDeviceAsync(version, profileName, connectionMethod, siteId, isPermanent);
            if (device == null)
            {
                return false;
            }

            if (connectionMethod.IsSimulated)
            {
                if (await FindDeviceWithSerialNumberAsync(device.SerialNumber) != null)
                {
                    return true;
                }
            }

            await device.DisconnectAsync(DeviceDisconnectionReason.Unexplained);
            return true;

        }

        /// <summary>
        /// Writes a success item and, for adapter devices, a second item with the software version
        /// that reuses the same content. A DeviceConnectionFailedException from these steps is
        /// logged as a failure item and not rethrown.
        /// </summary>
        public async Task WriteConnectionStatusToLog(Device device)
        {
            DeviceConnectionEventLogItemType.Content eventLogItemContent =
                CreateConnectionEventLogItemContent<DeviceConnectionEventLogItemType.Content>(
                    device.ConnectionMethod.Profile.Name, device.ConnectionMethod.Method);
            try
            {
                eventLogItemContent.IsSuccess = true;
                eventLogItemContent.SerialNumber = device.SerialNumber;
                await _eventLogServices.CreateItemAsync("device-connection",
                    _languageServices.Format("SuccessfullyConnectedToDevice", device.Name),
                    DateTime.UtcNow, null!, eventLogItemContent, device.Id, null!, device.SiteId);

                if (device.IsAdapter)
                {
                    string version = await device.Connection.GetSoftwareVersionAsync();
                    await _eventLogServices.CreateItemAsync("device-connection",
                        _languageServices.Format("Version {0} of PCM used.", version), DateTime.UtcNow, null!,
                        eventLogItemContent, device.Id, null!, device.SiteId);
                }
            }
            catch (DeviceConnectionFailedException ex)
            {
                eventLogItemContent.Failure = ex.Failure;
                eventLogItemContent.SerialNumber = ex.SerialNumber;
                await _eventLogServices.CreateItemAsync("device-connection",
                    _languageServices.GetString("FailedToConnectToDevice"),
                    DateTime.UtcNow, null!, eventLogItemContent, null!, null!, null!);
            }
        }

        /// <summary>
        /// Forwards without the site, so the temporary PCM device is created in the default site.
        /// </summary>
        public async Task RestartPcm(string selectedProduct, object connection, string selectedSite,
            ProtocolType protocol, BusType bus, CancellationToken cancellationToken = default)
        {
            await RestartPcm(selectedProduct, connection, protocol, bus, cancellationToken);
        }

        #endregion

        #endregion

        #region Nested type: DeviceFactory

        /// <summary>
        /// Exported so the container can compose Device instances; imported above as
        /// _deviceFactory.
        /// </summary>
        [Export]
        private class DeviceFactory : CompositionFactory<Device>
        {
        }

        /// <summary>
        /// Exported as a singleton composition factory that produces DeviceSession instances.
        /// </summary>
        [Export(LifeStyle = ComponentLifeStyle.Singleton)]
        internal class DeviceSessionFactory : CompositionFactory<DeviceSession>
        {
        }

        #endregion
    }
}
