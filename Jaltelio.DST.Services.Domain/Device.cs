/*
 * Models one device of a site. Create stores its identity and builds its elements and alarms from
 * the product, and UseConnectionAsync attaches a connection, opens a live session if needed and,
 * on reconnects, raises the did-connect event and starts the periodic tasks. Element reads and
 * writes, raw dumps and log file transfers reach the connection one at a time under a single
 * semaphore, and each read records a timestamp per element so that callers can reuse values
 * younger than a given age. Conditions are evaluated in three-valued logic on cached values, and
 * events run the sequences of the product, or of a firmware package during installation, which can
 * write elements, raise further events and invoke operations. Disconnecting, whether requested or
 * reported by the connection, ends the session, stops scheduled work and writes an event log item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.IO;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Json;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Scheduling;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Connectivity.Modbus;
using Jaltelio.DST.Services.Connectivity.Simulation;
using Jaltelio.DST.Services.Domain.Services;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Domain
{
    /// <summary>
    /// A device of a site: its product, its elements read from and written to its connection, its alarms,
    /// sessions and the sequences its product runs on events.
    /// </summary>
    [Export(ComponentLifeStyle.Transient)]
    public class Device : ModelBase, IDevice, ILoggable
    {
        /// <summary>
        /// One element per product definition name. SetupProduct rebuilds the map, so edited values
        /// are lost when the product changes.
        /// </summary>
        private readonly Dictionary<string, DeviceElement> _elementsByName = new Dictionary<string, DeviceElement>();
        private readonly List<Alarm> _alarms = new List<Alarm>();
        private readonly List<DeviceFirmwareUsage> _firmwareUsages = new List<DeviceFirmwareUsage>();
        /// <summary>
        /// UTC time of the last successful read of each element. UpdateElementsAsync skips elements
        /// read within maxDelay. The map is cleared when the device values may have changed behind
        /// it (new connection, product change, raw dump write), and an entry is removed after its
        /// element is written.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _readTimestampsByName = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// A single permit, so every read, write, dump or file transfer this device starts on its
        /// connection waits for the previous one to finish.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// SetupDeviceScheduling and OnDispose increment this counter. Scheduled tasks compare it
        /// with the value they captured and stop once a newer setup or disposal has happened.
        /// </summary>
        private int _schedulingGeneration;
        /// <summary>
        /// Keeps the one-second alarm update from overlapping itself, because the scheduler starts
        /// it without waiting for the previous run.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Changed only by PerformFirmwareUpgradeAvailabilityAsync, which raises
        /// AvailableAlertsChanged when the value flips.
        /// </summary>
        private bool _isNewFirmwareAvailable;

        [Import(true)] private readonly IDeviceServices _deviceServices = null;
        [Import(true)] private readonly IConnectionServices _connectionServices = null;
        [Import(true)] private readonly IEventLogServices _eventLogServices = null;
        [Import(true)] private readonly ISchedulingServices _schedulingServices = null;
        [Import(true)] private readonly DeviceServices.DeviceSessionFactory _sessionFactory = null;
        [Import(true)] private readonly AlarmFactory _alarmFactory = null;
        /// <summary>
        /// These four may stay null. The firmware lookups use ?. and then give no packages.
        /// </summary>
        [Import(allowDefault: true)] private readonly IFirmwareServices _firmwareServices = null;
        [Import(allowDefault: true)] private readonly IImcAPIServices _imcApiServices = null;
        [Import(allowDefault: true)] private readonly ImcAPIServices _imcApiConverter = null;
        [Import(allowDefault: true)] private readonly IAlarmLogServices _alarmLogServices = null;

        #region Properties

        public string SiteId { get; private set; }

        public string Name { get; private set; }

        public string SerialNumber { get; set; }

        public bool IsAnonymous { get; private set; }

        public bool IsPermanent { get; private set; }

        public bool IsConnecting { get; private set; }

        public bool IsDisconnecting { get; private set; }

        public bool IsConnected { get; private set; }

        public bool IsConnectedToSimulator => IsConnected && Connection is SimulatedConnection;

        public bool IsInExclusiveMode { get; private set; }

        public bool IsNewFirmwareAvailable => _isNewFirmwareAvailable;

        /// <summary>
        /// True only when a firmware alert is active and DeviceHelper recommends an update for the
        /// product version and adapter flag.
        /// </summary>
        public bool ShouldUpdateFirmware => IsNewFirmwareAvailable && DeviceHelper.IsDeviceFirmwareUpdateRecommended(Product.Version, IsAdapter);

        public bool HasAddedFirmware => _firmwareUsages.Any();

        public bool IsAdapter => Product.IsAdapter;

        public bool IsConnectedAsAdapter => IsConnected && IsAdapter;

        public bool IsRunning { get; set; }

        public IProduct Product { get; private set; }

        public string ProductId => Product.Id;

        public Connection Connection { get; private set; }

        public Connection ConnectionMethod => Connection;

        public IEnumerable<IDeviceElement> Elements => _elementsByName.Values.ToArray();

        /// <summary>
        /// Copies are returned, so callers can enumerate while the map is rebuilt.
        /// </summary>
        public IEnumerable<IDeviceElement> ModifiedElements => _elementsByName.Values.Where(e => e.IsModified).ToArray();

        public IEnumerable<IAlarm> Alarms => _alarms.ToArray();

        public IEnumerable<IDeviceFirmwareUsage> FirmwareUsages => _firmwareUsages.ToArray();

        /// <summary>
        /// The adapter (PCM) device connected through this device's connection (its adapter connection method's primary).
        /// </summary>
        public Device AdapterDevice => Connection == null ? null : _deviceServices.GetConnectedDevices().OfType<Device>()
            .FirstOrDefault(d => (d.Connection?.Method as AdapterConnectionMethod)?.PrimaryConnection == Connection);

        IDevice IDevice.AdapterDevice => AdapterDevice;

        public IDeviceSession Session { get; private set; }

        public ISimulator Simulator { get; private set; }

        protected override string AutomationContextPath => $"device.{Id}";

        #endregion

        #region Events

        public event EventHandler Connected;
        public event EventHandler<DeviceDisconnectedEventArgs> Disconnected;
        public event EventHandler Renamed;
        public event EventHandler ExclusiveModeChanged;
        public event EventHandler SessionOpened;
        public event EventHandler SessionClosed;
        public event EventHandler ProductChanged;
        public event EventHandler FirmwareInstallationCompleted;
        public event EventHandler FactoryResetCompleted;
        public event EventHandler PumpCleaningStarted;
        public event EventHandler PumpCleaningFinished;
        public event EventHandler AvailableAlertsChanged;

        #endregion

        #region Creation

        /// <summary>
        /// The base Create(id) runs first, and SetupProduct runs last because it needs the imported
        /// alarm factory. The connection's Disconnected handler is attached only by
        /// UseConnectionAsync, not here.
        /// </summary>
        public void Create(IProduct product, string id, string name, string serialNumber, Connection connection, bool isAnonymous, string siteId, bool isPermanent)
        {
            Create(id);

            Name = name;
            SerialNumber = serialNumber;
            Connection = connection;
            IsAnonymous = isAnonymous;
            SiteId = siteId;
            IsPermanent = isPermanent;

            SetupProduct(product);
        }

        private void SetupProduct(IProduct product)
        {
            Product = product;

            // Old alarms are detached before being disposed, so a late code change cannot raise
            // AvailableAlertsChanged for an alarm that is gone.
            foreach (var alarm in _alarms)
            {
                alarm.CurrentCodeChanged -= HandleAlarmCurrentCodeChanged;
                alarm.Dispose();
            }

            _alarms.Clear();
            _elementsByName.Clear();
            _readTimestampsByName.Clear();

            foreach (var definition in product.DeviceElements.OrEmpty())
            {
                // Assigning by indexer means a duplicate definition name keeps the last definition
                // instead of throwing.
                _elementsByName[definition.Name] = new DeviceElement(this, definition);
            }

            // Alarms are built after the elements because each one is kept only if its element
            // exists in this product.
            foreach (var definition in product.Alarms.OrEmpty())
            {
                var alarm = _alarmFactory.Create();
                alarm.Setup(this, definition);
                // An alarm whose element is missing is disposed right after setup and never
                // listened to.
                if (GetElement(definition.ElementName) == null)
                {
                    alarm.Dispose();
                    continue;
                }

                alarm.CurrentCodeChanged += HandleAlarmCurrentCodeChanged;
                _alarms.Add(alarm);
            }
        }

        #endregion

        #region Elements

        public DeviceElement GetElement(string elementName)
        {
            // A null name returns null, because a dictionary lookup with a null key would throw.
            return elementName == null ? null : _elementsByName.GetValueOrDefault(elementName);
        }

        IDeviceElement IDevice.GetElement(string elementName) => GetElement(elementName);

        public object GetDeviceElementValue(string elementName)
        {
            return GetElement(elementName)?.CurrentValue;
        }

        /// <summary>
        /// Returns false without reading when CheckConnectionState refuses, that is, while
        /// connecting, disconnected, disconnecting, or in exclusive mode without the override. It
        /// returns true when nothing needs reading.
        /// </summary>
        public async Task<bool> UpdateElementsAsync(IEnumerable<string> deviceElementNames, TimeSpan maxDelay, bool overrideExclusiveMode = false)
        {
            if (!CheckConnectionState(overrideExclusiveMode))
            {
                return false;
            }

            var now = DateTime.UtcNow;
            // Names expand to the elements each element references, duplicates removed. With
            // maxDelay 1 s, an element read 0.4 s ago is skipped and one read 1.2 s ago is read
            // again. With TimeSpan.Zero every element is read.
            var elements = deviceElementNames.OrEmpty()
                .Select(GetElement)
                .WhereNotNull()
                .SelectMany(e => e.GetReferencedDeviceElements())
                .Cast<DeviceElement>()
                .Distinct()
                .Where(e => !_readTimestampsByName.TryGetValue(e.Name, out var timestamp) || now - timestamp >= maxDelay)
                .ToArray();

            return await ReadElementsAsync(elements);
        }

        public async Task UpdateVersionConditionValuesAsync(DeviceElementCondition condition)
        {
            // Unlike UpdateElementsAsync, this skips the connection-state check and the age
            // filter, so it reads even in exclusive mode.
            var elements = condition.GetReferencedDeviceElementNames().Select(GetElement).WhereNotNull().ToArray();
            await ReadElementsAsync(elements);
        }

        public async Task UpdateSnapshottedValuesAsync()
        {
            var elements = _elementsByName.Values.Where(e => e.Definition.IsSnapshotted).ToArray();
            // Snapshots are copied only after a successful read. A failed read leaves the previous
            // snapshots in place.
            if (await ReadElementsAsync(elements))
            {
                foreach (var element in elements)
                {
                    element.SnapshottedValue = element.CurrentValue;
                }
            }
        }

        private async Task<bool> ReadElementsAsync(DeviceElement[] elements)
        {
            // Composed elements, virtual names and write-only elements are never requested from
            // the connection.
            var readable = elements
                .Where(e => !e.IsComposed && !DeviceElement.IsVirtualElementName(e.Name) && e.Access != DeviceElementAccess.WriteOnly)
                .ToArray();

            if (readable.Length > 0)
            {
                // The connection is checked only when something must be read. A list of only
                // composed elements succeeds even while disconnected.
                if (Connection == null || !Connection.IsConnected)
                {
                    return false;
                }

                DeviceElementValue[] values;
                // Any exception from the connection is logged and gives false, and no value or
                // timestamp is changed.
                await _connectionLock.WaitAsync();
                try
                {
                    values = await Connection.ReadAsync(readable.Select(e => e.Name).ToArray());
                }
                catch (Exception ex)
                {
                    this.LogError($"Failed to read elements from device: {this.GetLogString()}. Reason: {ex.Message}");
                    return false;
                }
                finally
                {
                    _connectionLock.Release();
                }

                var timestamp = DateTime.UtcNow;
                // Names the reply leaves out keep their old value and timestamp, so they are read
                // again next time. Names not in the map are ignored.
                foreach (var value in values.OrEmpty())
                {
                    var element = GetElement(value.Name);
                    if (element == null)
                    {
                        continue;
                    }

                    // The raw value is kept before the modifiers run. CurrentValue holds the
                    // modified value.
                    element.LastReadRawValue = value.Value;
                    element.CurrentValue = element.ApplyModifiers(value.Value);
                    _readTimestampsByName[element.Name] = timestamp;
                }
            }

            // Composed elements are notified after their parts are updated, so they recompute from
            // the fresh values.
            foreach (var element in elements.Where(e => e.IsComposed))
            {
                element.NotifyCurrentValuePotentiallyChanged();
                element.NotifyEditedValuePotentiallyChanged();
            }

            return true;
        }

        public async Task<(bool successful, IEnumerable<string> failedElementNames)> SubmitEditedValuesAsync(bool overrideExclusiveMode = false)
        {
            var elements = _elementsByName.Values.Where(e => e.IsModified && !e.IsComposed).ToArray();
            // When the state check fails, every modified element is reported as failed and nothing
            // is sent.
            if (!CheckConnectionState(overrideExclusiveMode))
            {
                return (false, elements.Select(e => e.Name).ToArray());
            }

            return await WriteElementsAsync(elements);
        }

        private async Task<(bool successful, IEnumerable<string> failedElementNames)> WriteElementsAsync(DeviceElement[] elements)
        {
            // An empty list succeeds without taking the lock or touching the connection.
            if (elements.Length == 0)
            {
                return (true, new string[0]);
            }

            // Each edited value goes through the element's modifiers before it is sent.
            var values = elements.Select(e => new DeviceElementValue(e.Name, e.ApplyModifiers(e.EditedValue, true))).ToArray();

            Dictionary<string, bool> results;
            await _connectionLock.WaitAsync();
            try
            {
                results = await Connection.WriteAsync(values);
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to write elements to device: {this.GetLogString()}. Reason: {ex.Message}");
                // A throwing write is treated as an empty result, so every element below counts as
                // failed.
                results = new Dictionary<string, bool>();
            }
            finally
            {
                _connectionLock.Release();
            }

            // A name missing from the results counts as failed. For example, results {A: true} for
            // elements A and B fail only B.
            var failed = elements.Where(e => !results.GetValueOrDefault(e.Name)).ToArray();
            foreach (var element in elements.Except(failed))
            {
                // Written elements take their edited value as applied, and their timestamp is
                // dropped so the next update reads them back from the device.
                element.ApplyEditedValue();
                _readTimestampsByName.TryRemove(element.Name, out _);
            }

            foreach (var element in failed)
            {
                this.LogError($"Failed to write element: \"{element.Name}\" to device: {this.GetLogString()}.");
            }

            return (failed.Length == 0, failed.Select(e => e.Name).ToArray());
        }

        #endregion

        #region Connection

        /// <summary>
        /// The checks run in order. While IsConnecting, the answer is isConnectingAccepted whatever
        /// else holds. Otherwise a disconnected device is refused, a disconnecting one is refused
        /// unless accepted, and exclusive mode is refused unless accepted. For example, a connected
        /// device in exclusive mode called with all defaults gives false.
        /// </summary>
        public bool CheckConnectionState(bool isExclusiveModeAccepted = false, bool isConnectingAccepted = false, bool isDisconnectingAccepted = false)
        {
            if (IsConnecting)
            {
                return isConnectingAccepted;
            }

            if (!IsConnected)
            {
                return false;
            }

            if (IsDisconnecting && !isDisconnectingAccepted)
            {
                return false;
            }

            return !IsInExclusiveMode || isExclusiveModeAccepted;
        }

        public object GetConnectionMethod()
        {
            return Connection?.Method;
        }

        public async Task UseConnectionAsync(IConnection connection)
        {
            await UseConnectionAsync(connection, false);
        }

        public async Task UseConnectionAsync(object connection, bool isReconnect)
        {
            // The handler is detached from the old connection, so its later Disconnected events
            // cannot end this device's session.
            if (Connection != null)
            {
                Connection.Disconnected -= HandleConnectionDisconnectedAsync;
            }

            // The cast throws InvalidCastException when the object is not a Connection.
            Connection = (Connection)connection;
            Connection.Disconnected += HandleConnectionDisconnectedAsync;
            // A connection without a serial number leaves the current SerialNumber in place.
            if (Connection.SerialNumber != null)
            {
                SerialNumber = Connection.SerialNumber;
            }

            // The read timestamps belonged to the previous connection, so every element is read
            // again.
            _readTimestampsByName.Clear();
            IsConnected = Connection.IsConnected;
            await SetupSimulatorAsync();

            // A new session is opened only when there is none or the current one is no longer
            // live. A live session carries on across the reconnect.
            if (Session == null || !Session.IsLive)
            {
                var session = _sessionFactory.Create();
                session.Create(UniqueIdHelper.NewString(), this, DateTime.UtcNow, true);
                Session = session;
                SessionOpened.Raise(this);
            }

            // With isReconnect false, the did-connect event, the scheduling and Connected are left
            // to the caller, as ReconnectAsync does.
            if (isReconnect)
            {
                await RaiseEventAsync(DeviceEvents.DidConnect);
                await SetupDeviceScheduling();
                RaiseConnected();
            }
        }

        public async Task SetupSimulatorAsync()
        {
            Simulator = (Connection as SimulatedConnection)?.Simulator;
        }

        public async Task SetupDeviceScheduling()
        {
            // The counter is captured here. For example, a first call captures 1 and a second call
            // captures 2, after which every task scheduled by the first call sees the mismatch and
            // is cancelled.
            var generation = ++_schedulingGeneration;
            Func<bool> isCancelled = () => IsDisposed || !IsConnected || generation != _schedulingGeneration;

            // The task is started with a discard so that the scheduler callback does not wait for
            // the update to finish.
            _schedulingServices.Schedule(TimeSpan.FromSeconds(1), SchedulationMode.Repeated, () => _ = UpdateScheduledAsync(), isCancelled);

            var recordingInterval = ApplicationSettings._.SessionRecordingInterval;
            // A zero or negative interval turns session recording off.
            if (recordingInterval > TimeSpan.Zero)
            {
                _schedulingServices.Schedule(recordingInterval, SchedulationMode.Repeated, () => _ = RecordSessionValuesAsync(), isCancelled);
            }

            if (Product.HeartbeatInterval.HasValue && Product.HeartbeatInterval > TimeSpan.Zero)
            {
                _schedulingServices.Schedule(Product.HeartbeatInterval.Value, SchedulationMode.Repeated, () => _ = RaiseEventAsync(DeviceEvents.Heartbeat), isCancelled);
            }
        }

        public void RaiseConnected()
        {
            this.LogInfo($"Device connected: {this.GetLogString()}.");
            AutomationContext?.EnqueueEvent("connected");
            Connected.Raise(this);
        }

        /// <summary>
        /// Requires a current connection, because its method is reused.
        /// </summary>
        public async Task ReconnectAsync()
        {
            await ReconnectAsync(Connection.Method);
        }

        public async Task ReconnectAsync(object connectionMethod)
        {
            // An already connected device returns at once, without any events.
            if (IsConnected)
            {
                return;
            }

            // While IsConnecting is set, CheckConnectionState refuses callers that do not accept
            // connecting, so scheduled reads pause. The finally block clears it even when
            // connecting throws; in that case no events are raised.
            IsConnecting = true;
            try
            {
                var connection = await _connectionServices.ConnectAsync(Product, (ConnectionMethod)connectionMethod);
                await UseConnectionAsync(connection, false);
            }
            finally
            {
                IsConnecting = false;
            }

            await RaiseEventAsync(DeviceEvents.DidConnect);
            await SetupDeviceScheduling();
            RaiseConnected();
        }

        public async Task ReconnectProductAsync()
        {
            // The method is captured before disconnecting, and the device keeps it for the new
            // connection.
            var connectionMethod = Connection.Method;
            await DisconnectAsync(DeviceDisconnectionReason.ManualDisconnect);

            IsConnecting = true;
            try
            {
                var connection = await _connectionServices.ConnectAsync(Product, connectionMethod);
                // The device services decide whether the new connection is attached to this
                // device.
                await _deviceServices.ConnectDeviceIfConnectionIsCompatible(this, connection);
            }
            finally
            {
                IsConnecting = false;
            }

            await RaiseEventAsync(DeviceEvents.DidConnect);
            await SetupDeviceScheduling();
            RaiseConnected();
        }

        public async Task DisconnectAsync(DeviceDisconnectionReason reason)
        {
            if (!IsConnected || Connection == null)
            {
                return;
            }

            // The adapter connected through this device's connection goes with it.
            await (AdapterDevice?.DisconnectAsync(reason) ?? Task.CompletedTask);

            // The adapter has already been disconnected at this point. IsDisconnecting lets the
            // will-disconnect sequence write, because RunSequenceAsync accepts the disconnecting
            // state for writes.
            IsDisconnecting = true;
            try
            {
                try
                {
                    await RaiseEventAsync(DeviceEvents.WillDisconnect);
                }
                catch (Exception ex)
                {
                    // A failing will-disconnect sequence is only logged, and the disconnect goes
                    // on.
                    this.LogWarning($"Unable to run the will-disconnect sequence on device: {this.GetLogString()}. Reason: {ex.Message}");
                }

                // The handler is detached first, so the connection's own Disconnected event does
                // not run OnDisconnectedAsync. Only the requested reason, with no error message,
                // is recorded.
                Connection.Disconnected -= HandleConnectionDisconnectedAsync;
                await Connection.DisconnectAsync(reason);
            }
            finally
            {
                IsDisconnecting = false;
            }

            await OnDisconnectedAsync(reason, null);
        }

        private async Task HandleConnectionDisconnectedAsync(object sender, ConnectionDisconnectedEventArgs e)
        {
            // Events from a connection that has since been replaced are ignored.
            if (sender != Connection)
            {
                return;
            }

            Connection.Disconnected -= HandleConnectionDisconnectedAsync;
            await OnDisconnectedAsync(e.Reason, e.ErrorMessage);
        }

        private async Task OnDisconnectedAsync(DeviceDisconnectionReason reason, string errorMessage)
        {
            // Runs at most once per connection, because the first call clears IsConnected.
            if (!IsConnected)
            {
                return;
            }

            // Clearing IsConnected also cancels the scheduled tasks through their isCancelled
            // check. Exclusive mode never outlives a connection.
            IsConnected = false;
            IsInExclusiveMode = false;

            if (Session is DeviceSession session && session.IsLive)
            {
                session.Complete();
                SessionClosed.Raise(this);
            }

            this.LogInfo($"Device disconnected: {this.GetLogString()}. Reason: {reason}.");

            var content = new DeviceDisconnectionEventLogItemType.Content
            {
                Reason = reason,
                ErrorMessage = errorMessage,
                SerialNumber = SerialNumber,
                ProfileName = Connection?.Profile?.Name,
                IsSimulated = Connection?.Method?.IsSimulated ?? false,
                SimulatorName = Connection?.Method?.SimulatorName
            };
            // The event log item refers to the session that has just been completed.
            await _eventLogServices.CreateItemAsync(DeviceDisconnectionEventLogItemType.TypeId, "DeviceDisconnection", DateTime.UtcNow, null, content, Id, Session?.Id, SiteId);

            AutomationContext?.EnqueueEvent("disconnected", reason.ToString());
            Disconnected.Raise(this, new DeviceDisconnectedEventArgs(reason, errorMessage));
        }

        public async Task RequestExclusiveModeAsync(bool exclusiveMode)
        {
            if (IsInExclusiveMode == exclusiveMode)
            {
                return;
            }

            // While this is set, CheckConnectionState refuses every caller that does not accept
            // exclusive mode, including the scheduled alarm updates and session recording.
            IsInExclusiveMode = exclusiveMode;
            this.LogInfo($"Exclusive mode {(exclusiveMode ? "entered" : "left")} on device: {this.GetLogString()}.");
            ExclusiveModeChanged.Raise(this);
        }

        #endregion

        #region Scheduled updates

        private async Task UpdateScheduledAsync()
        {
            // The run is skipped when the previous one is still running or the connection state
            // refuses it.
            if (_isUpdating || !CheckConnectionState())
            {
                return;
            }

            _isUpdating = true;
            try
            {
                // Collects every alarm's element and its indicator's element, with nulls and
                // duplicates removed.
                var alarmElementNames = Product.Alarms.OrEmpty()
                    .SelectMany(a => new[] { a.ElementName, Product.GetAlarmIndicator(a.IndicatorName)?.ElementName })
                    .WhereNotNull()
                    .Distinct()
                    .ToArray();

                // Values read within the last second are reused. If the read fails, the alarms are
                // not updated in this run.
                if (!await UpdateElementsAsync(alarmElementNames, TimeSpan.FromSeconds(1)))
                {
                    return;
                }

                foreach (var alarm in _alarms)
                {
                    await alarm.UpdateAsync(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, because nothing awaits this task.
                this.LogError(ex, $"Failed to update device: {this.GetLogString()}.");
            }
            finally
            {
                _isUpdating = false;
            }
        }

        private async Task RecordSessionValuesAsync()
        {
            if (Session?.IsLive != true || !CheckConnectionState())
            {
                return;
            }

            var recordedElements = _elementsByName.Values.Where(e => e.Definition.IsRecorded).ToArray();
            // TimeSpan.Zero forces a fresh read. Values are recorded only after a successful read,
            // all with the same timestamp.
            if (await UpdateElementsAsync(recordedElements.Select(e => e.Name), TimeSpan.Zero))
            {
                var timestamp = DateTime.UtcNow;
                foreach (var element in recordedElements)
                {
                    element.RecordCurrentValue(timestamp);
                }
            }
        }

        private void HandleAlarmCurrentCodeChanged(object sender, EventArgs e)
        {
            var alarm = (Alarm)sender;
            // Once an alarm has no current code, its manual reset flag is cleared, so the next
            // code starts out not reset.
            if (alarm.CurrentCode == null)
            {
                alarm.IsManuallyReset = false;
            }

            AvailableAlertsChanged.Raise(this);
        }

        #endregion

        #region Conditions

        public bool? EvaluateConditions(IEnumerable<DeviceElementCondition> rootConditions)
        {
            string message = null;
            return EvaluateConditions(rootConditions, ref message);
        }

        /// <summary>
        /// Three-valued AND: the first false returns false at once; otherwise any null makes the
        /// result null; otherwise it is true. An empty list gives true. For example, [true, null,
        /// true] gives null and [null, false] gives false. message ends up holding the last reason
        /// written by any condition.
        /// </summary>
        public bool? EvaluateConditions(IEnumerable<DeviceElementCondition> rootConditions, ref string message)
        {
            bool? result = true;
            foreach (var condition in rootConditions.OrEmpty())
            {
                var conditionResult = EvaluateCondition(condition, ref message);
                if (conditionResult == false)
                {
                    return false;
                }

                if (conditionResult == null)
                {
                    result = null;
                }
            }

            return result;
        }

        private bool? EvaluateCondition(DeviceElementCondition condition, ref string message)
        {
            switch (condition.Operator)
            {
                case DeviceElementConditionOperator.And:
                    return EvaluateConditions(condition.Conditions, ref message);

                // Three-valued OR: the first true returns true; otherwise any null makes the
                // result null; otherwise false. An empty list gives false.
                case DeviceElementConditionOperator.Or:
                    bool? anyResult = false;
                    foreach (var child in condition.Conditions)
                    {
                        var childResult = EvaluateCondition(child, ref message);
                        if (childResult == true)
                        {
                            return true;
                        }

                        if (childResult == null)
                        {
                            anyResult = null;
                        }
                    }

                    return anyResult;

                // Negates the AND of the children. An unknown result stays unknown.
                case DeviceElementConditionOperator.Not:
                    var allResult = EvaluateConditions(condition.Conditions, ref message);
                    return allResult.HasValue ? !allResult.Value : (bool?)null;
            }

            // Operands are resolved from cached element values. A resolve failure makes the result
            // unknown and keeps its message.
            object left, right;
            try
            {
                left = ResolveProperty(condition.LeftOperand);
                right = ResolveProperty(condition.RightOperand);
            }
            catch (DeviceElementPropertyResolveException ex)
            {
                message = ex.Message;
                return null;
            }

            // Only a missing left value makes the result unknown. A null right value goes on to
            // the comparison.
            if (left == null)
            {
                message = $"No value for: {condition.LeftOperand}.";
                return null;
            }

            var result = condition.ConditionType == DeviceElementConditionType.Version
                ? VersionComparisonHelper.Compare(left, right, condition.Operator)
                : Compare(left, right, condition.Operator);

            // Only a false result writes a message. A true one leaves any earlier message in
            // place.
            if (!result)
            {
                message = $"Condition not met: {condition.LeftOperand} (value: {left}) {condition.Operator} {condition.RightOperand}.";
            }

            return result;
        }

        /// <summary>
        /// Equal and NotEqual go through ComparisonHelper. The ordering operators need both
        /// operands as doubles, and if either fails to convert the result is false, not unknown.
        /// For example, 7 GreaterThan 5 gives true.
        /// </summary>
        private static bool Compare(object left, object right, DeviceElementConditionOperator conditionOperator)
        {
            switch (conditionOperator)
            {
                case DeviceElementConditionOperator.Equal:
                    return ComparisonHelper.AreEqual(left, right, true);
                case DeviceElementConditionOperator.NotEqual:
                    return !ComparisonHelper.AreEqual(left, right, true);
            }

            if (!ConversionHelper.TryConvert(out double l, left) || !ConversionHelper.TryConvert(out double r, right))
            {
                return false;
            }

            switch (conditionOperator)
            {
                case DeviceElementConditionOperator.GreaterThan:
                    return l > r;
                case DeviceElementConditionOperator.GreaterThanOrEqual:
                    return l >= r;
                case DeviceElementConditionOperator.LessThan:
                    return l < r;
                case DeviceElementConditionOperator.LessThanOrequal:
                    return l <= r;
                default:
                    throw new NotSupportedException($"Unknown condition operator: {conditionOperator}.");
            }
        }

        private object ResolveProperty(DeviceElementProperty property)
        {
            // GetDeviceElementValue returns the cached CurrentValue and does not read the device,
            // so callers refresh the referenced elements first.
            return new DeviceElementPropertyResolver(property, GetDeviceElementValue).GetValue();
        }

        #endregion

        #region Events and sequences

        /// <summary>
        /// Outside a firmware installation, only the product's handlers and sequences take part.
        /// </summary>
        public async Task RaiseEventAsync(string eventName, DeviceEventTarget target = DeviceEventTarget.Self)
        {
            await RaiseEventAsync(eventName, target, new IEventHandlerProvider[] { Product });
        }

        private async Task RaiseEventAsync(string eventName, DeviceEventTarget target, IEventHandlerProvider[] providers)
        {
            // The adapter device raises the event through its own public method, so the adapter's
            // product handles it and the providers given here are not passed on.
            if (target == DeviceEventTarget.Adapter)
            {
                var adapterDevice = AdapterDevice;
                if (adapterDevice == null)
                {
                    this.LogWarning($"No adapter device to raise event: \"{eventName}\" on for device: {this.GetLogString()}.");
                    return;
                }

                await adapterDevice.RaiseEventAsync(eventName);
                return;
            }

            // Every matching handler of every provider runs, in provider order. Each handler's
            // sequence is looked up only in the provider that declared the handler.
            foreach (var provider in providers)
            {
                foreach (var handler in provider.EventHandlers.OrEmpty().Where(h => h.EventName == eventName))
                {
                    var sequence = provider.Sequences.OrEmpty().FirstOrDefault(s => s.Id == handler.SequenceName);
                    if (sequence == null)
                    {
                        this.LogError($"Unknown sequence: \"{handler.SequenceName}\" for event: \"{eventName}\" on device: {this.GetLogString()}.");
                        continue;
                    }

                    this.LogInfo($"Event: \"{eventName}\" runs sequence: \"{sequence.Id}\" on device: {this.GetLogString()}.");
                    await RunSequenceAsync(sequence, providers);
                }
            }

            // This runs only after every sequence has finished. A throwing sequence skips it.
            AutomationContext?.EnqueueEvent("event", eventName);
        }

        private async Task RunSequenceAsync(DeviceSequenceDefinition sequence, IEventHandlerProvider[] providers)
        {
            // Condition values are re-read with exclusive mode overridden. An unknown result
            // counts as not met.
            await UpdateElementsAsync(sequence.Conditions.SelectMany(c => c.GetReferencedDeviceElementNames()), TimeSpan.Zero, true);
            if (EvaluateConditions(sequence.Conditions) != true)
            {
                this.LogDebug($"Skipping sequence: \"{sequence.Id}\", its conditions are not met.");
                return;
            }

            foreach (var step in sequence.Steps)
            {
                // Being in exclusive mode already also counts as an override, so sequences run
                // during exclusive mode can still read and write.
                var overrideExclusiveMode = sequence.OverrideExclusiveMode || step.OverrideExclusiveMode || IsInExclusiveMode;

                await UpdateElementsAsync(step.Conditions.SelectMany(c => c.GetReferencedDeviceElementNames()), TimeSpan.Zero, overrideExclusiveMode);
                if (EvaluateConditions(step.Conditions) != true)
                {
                    this.LogDebug($"Skipping step: \"{step.Name}\" of sequence: \"{sequence.Id}\", its conditions are not met.");
                    continue;
                }

                if (step.PreLogMessage != null)
                {
                    this.LogInfo(step.PreLogMessage);
                }

                if (step.PreDelay.HasValue)
                {
                    await Task.Delay(step.PreDelay.Value);
                }

                var setElements = new List<DeviceElement>();
                foreach (var setter in step.Setters)
                {
                    var element = GetElement(setter.ElementName);
                    if (element == null)
                    {
                        this.LogError($"Unknown element: \"{setter.ElementName}\" in step: \"{step.Name}\" of sequence: \"{sequence.Id}\".");
                        continue;
                    }

                    // The setter's value is resolved and converted to the element's CLR type.
                    // ForceUpdate marks the element modified even when the value is unchanged, so
                    // it is written anyway.
                    element.EditedValue = ConversionHelper.Convert(ResolveProperty(setter.Value), element.ClrType);
                    if (setter.ForceUpdate == true)
                    {
                        element.ForceModified();
                    }

                    if (element.IsModified)
                    {
                        setElements.Add(element);
                    }
                }

                // Writes are allowed while disconnecting, so will-disconnect sequences can still
                // write. If the state check refuses, the write is skipped and the step goes on.
                if (setElements.Any() && CheckConnectionState(overrideExclusiveMode, isDisconnectingAccepted: true))
                {
                    var result = await WriteElementsAsync(setElements.ToArray());
                    if (!result.successful)
                    {
                        // A failed write ends the whole sequence, and the exception reaches
                        // whoever raised the event.
                        throw new DeviceSequenceVerificationFailedException($"Failed to write: {result.failedElementNames.ToCsv(", ")} in step: \"{step.Name}\".");
                    }
                }

                foreach (var deviceEvent in step.Events)
                {
                    // Nested events use the same providers, so a package's sequences can trigger
                    // other sequences of that package.
                    await RaiseEventAsync(deviceEvent.EventName, deviceEvent.Target, providers);
                }

                foreach (var operation in step.Operations)
                {
                    // Failures of optional operations are logged as warnings. A required
                    // operation's exception ends the sequence.
                    try
                    {
                        await InvokeOperationAsync(operation.Name, operation.Parameters, overrideExclusiveMode);
                    }
                    catch (Exception ex) when (!operation.IsRequired)
                    {
                        this.LogWarning($"Optional operation: \"{operation.Name}\" failed. Reason: {ex.Message}");
                    }
                }

                if (step.PostDelay.HasValue)
                {
                    await Task.Delay(step.PostDelay.Value);
                }

                foreach (var verification in step.Verifications)
                {
                    // Verifications run after PostDelay on freshly read values. An unknown or
                    // false result throws, with the verification's own message or else the last
                    // condition message.
                    await UpdateElementsAsync(verification.Conditions.SelectMany(c => c.GetReferencedDeviceElementNames()), TimeSpan.Zero, overrideExclusiveMode);
                    string message = null;
                    if (EvaluateConditions(verification.Conditions, ref message) != true)
                    {
                        throw new DeviceSequenceVerificationFailedException(verification.ErrorMessage ?? message);
                    }
                }

                if (step.PostLogMessage != null)
                {
                    this.LogInfo(step.PostLogMessage);
                }
            }
        }

        public async Task InvokeOperationAsync(string operationName, JObject jParameters, bool overrideExclusiveMode)
        {
            var operation = _deviceServices.CreateOperation(operationName);
            if (operation == null)
            {
                throw new Exception($"Unknown device operation: \"{operationName}\".");
            }

            // UninitializeAsync runs even when InvokeAsync throws, but not when InitializeAsync
            // itself throws.
            await operation.InitializeAsync(operationName, this, overrideExclusiveMode);
            try
            {
                await operation.InvokeAsync(jParameters);
            }
            finally
            {
                await operation.UninitializeAsync();
            }
        }

        #endregion

        #region Alerts and firmware

        public bool IsAlertAvailable(Alert alert)
        {
            switch (alert)
            {
                case Alert.FirmwareUpgradeAvailable:
                    return IsNewFirmwareAvailable;
                case Alert.Notification:
                    return _alarms.Any(a => a.CurrentCode != null);
                default:
                    return false;
            }
        }

        public async Task PerformFirmwareUpgradeAvailabilityAsync()
        {
            // Only packages that declare notification conditions can raise the alert.
            var packages = (_firmwareServices?.GetFirmwarePackagesForProduct(ProductId)).OrEmpty()
                .Where(p => p.NotificationConditions.OrEmpty().Any())
                .ToArray();

            var isAvailable = false;
            // A disconnected device clears the alert, because isAvailable stays false.
            if (IsConnected)
            {
                foreach (var package in packages)
                {
                    await UpdateElementsAsync(package.NotificationConditions.SelectMany(c => c.GetReferencedDeviceElementNames()), TimeSpan.FromSeconds(1));
                    // One package whose conditions are all true is enough. An unknown result does
                    // not count.
                    isAvailable |= EvaluateConditions(package.NotificationConditions) == true;
                }
            }

            // AvailableAlertsChanged is raised only when the value actually flips.
            if (_isNewFirmwareAvailable != isAvailable)
            {
                _isNewFirmwareAvailable = isAvailable;
                AvailableAlertsChanged.Raise(this);
            }
        }

        public async Task InstallFirmwareAsync(IFirmwarePackage firmwarePackage, string port, Dictionary<IFirmwareFile, Dictionary<string, object>> fileContexts, IInstallFirmwareFeedback feedback)
        {
            // The package comes before the product, so for the same event the package's handlers
            // run first.
            var providers = new IEventHandlerProvider[] { firmwarePackage, Product };

            async Task RaisePackageEventsAsync(FirmwarePackageEventOccasion occasion)
            {
                if (firmwarePackage.Events != null && firmwarePackage.Events.TryGetValue(occasion, out var events))
                {
                    foreach (var deviceEvent in events)
                    {
                        await RaiseEventAsync(deviceEvent.EventName, deviceEvent.Target, providers);
                    }
                }
            }

            async Task RaiseFileEventsAsync(IFirmwareFile file, FirmwareFileEventOccasion occasion)
            {
                if (file.Events != null && file.Events.TryGetValue(occasion, out var events))
                {
                    foreach (var deviceEvent in events)
                    {
                        await RaiseEventAsync(deviceEvent.EventName, deviceEvent.Target, providers);
                    }
                }
            }

            // Fixed order: package begin, then per file before-each, file begin, the install, file
            // end and after-each, then package end. Any exception stops the chain, and then no
            // usage is recorded and FirmwareInstallationCompleted is not raised.
            await RaiseEventAsync(DeviceEvents.BeginInstallFirmwarePackage, DeviceEventTarget.Self, providers);
            await RaisePackageEventsAsync(FirmwarePackageEventOccasion.Begin);
            await RaisePackageEventsAsync(FirmwarePackageEventOccasion.BeforeFiles);
            await RaiseEventAsync(DeviceEvents.BeginInstallFirmwareFiles, DeviceEventTarget.Self, providers);

            foreach (var file in firmwarePackage.FirmwareFiles)
            {
                await RaisePackageEventsAsync(FirmwarePackageEventOccasion.BeforeEachFile);
                await RaiseFileEventsAsync(file, FirmwareFileEventOccasion.Begin);

                // A missing context dictionary, or a file without an entry, passes a null context.
                await _firmwareServices.InstallFirmwareFileAsync(file, port, fileContexts?.GetValueOrDefault(file), this, feedback);

                await RaiseFileEventsAsync(file, FirmwareFileEventOccasion.End);
                await RaisePackageEventsAsync(FirmwarePackageEventOccasion.AfterEachFile);
            }

            await RaiseEventAsync(DeviceEvents.EndInstallFirmwareFiles, DeviceEventTarget.Self, providers);
            await RaisePackageEventsAsync(FirmwarePackageEventOccasion.AfterFiles);
            await RaisePackageEventsAsync(FirmwarePackageEventOccasion.End);
            await RaiseEventAsync(DeviceEvents.EndInstallFirmwarePackage, DeviceEventTarget.Self, providers);

            var usage = new DeviceFirmwareUsage(this);
            usage.Setup(DateTime.UtcNow, firmwarePackage.Id);
            _firmwareUsages.Add(usage);

            FirmwareInstallationCompleted.Raise(this);
            // The alert is re-evaluated so that an installed package no longer shows as available.
            await PerformFirmwareUpgradeAvailabilityAsync();
        }

        public async Task<bool> IsFactoryResetAvailable(string productId)
        {
            return GetFactoryResetPackage(productId) != null;
        }

        public async Task InitiateAndPerformFactoryResetAsync(string productId)
        {
            var package = GetFactoryResetPackage(productId);
            if (package == null)
            {
                throw new InvalidOperationException($"No factory reset is available for product: \"{productId}\".");
            }

            // WriteRawDumpAsync clears the read timestamps, so every later update reads the reset
            // values.
            await WriteRawDumpAsync(package.FactoryReset.RawDump);
            FactoryResetCompleted.Raise(this);
        }

        private IFirmwarePackage GetFactoryResetPackage(string productId)
        {
            // The first package with a factory reset dump wins. Its conditions only have to be not
            // false, so unknown or empty conditions allow it. They are evaluated on cached values.
            return (_firmwareServices?.GetFirmwarePackagesForProduct(productId)).OrEmpty()
                .FirstOrDefault(p => p.FactoryReset?.RawDump != null && EvaluateConditions(p.FactoryReset.Conditions) != false);
        }

        public bool IsClearLogsAvailable(string productId)
        {
            // True only for the current product and only when it handles the "clear-logs" event.
            // The perform method below raises that event without checking productId.
            return Product.Id == productId && Product.EventHandlers.OrEmpty().Any(h => h.EventName == "clear-logs");
        }

        public async Task InitiateAndPerformClearLogsAsync(string productId)
        {
            await RaiseEventAsync("clear-logs");
        }

        public async Task<bool> IsDriveRunning()
        {
            return IsRunning;
        }

        #endregion

        #region Product, name and serial number

        public void Rename(string newName)
        {
            if (Name == newName)
            {
                return;
            }

            Name = newName;
            // Renaming always gives the device a real name, so it stops counting as anonymous.
            IsAnonymous = false;
            this.LogInfo($"Device renamed: {this.GetLogString()}.");
            Renamed.Raise(this);
        }

        /// <summary>
        /// No service password is defined for this version of the program, so the check refuses every password.
        /// </summary>
        public bool VerifyPassword(string password)
        {
            this.LogWarning($"Password check refused on device: {this.GetLogString()}.");
            return false;
        }

        public async Task ChangeSerialNumberAsync(string salesCode, string salesVersion, string serialNumber)
        {
            var names = Product.SerialNumberDeviceElementNames;
            // Three element names take sales code, sales version and serial number in that order.
            // Any other count takes only the serial number, so a product with 0 or 2 names fails
            // the check below.
            var values = names.Length == 3 ? new[] { salesCode, salesVersion, serialNumber } : new[] { serialNumber };
            if (names.Length != values.Length)
            {
                throw new InvalidOperationException($"The serial number of product: \"{Product.Meta.Title}\" cannot be changed.");
            }

            var elements = names.Select(GetElement).ToArray();
            for (var i = 0; i < elements.Length; i++)
            {
                elements[i].EditedValue = ConversionHelper.Convert(values[i], elements[i].ClrType);
                // Forcing the modified flag makes the serial parts be written even when they equal
                // the current values.
                elements[i].ForceModified();
            }

            var result = await WriteElementsAsync(elements);
            if (!result.successful)
            {
                throw new DeviceOperationFailedException(null, $"Failed to change the serial number of device: {this.GetLogString()}.");
            }

            // The serial number is read back from the connection instead of taken from the
            // arguments.
            SerialNumber = await Connection.ReloadSerialNumber();
        }

        public async Task ChangeProductAsync(IProduct newProduct, bool discardSessions = true)
        {
            // Only a session that is no longer live is dropped. A live session is kept.
            if (discardSessions && Session?.IsLive != true)
            {
                Session = null;
            }

            // Rebuilding from the new product drops every cached value and edit, and all alarms.
            SetupProduct(newProduct);
            this.LogInfo($"Product changed on device: {this.GetLogString()}.");
            ProductChanged.Raise(this);
        }

        #endregion

        #region Dumps and logs

        public async Task<DeviceDump> CreateDumpAsync()
        {
            return await Connection.CreateDumpAsync();
        }

        public async Task<DeviceRawDumpContract> ReadRawDumpAsync(IDeviceRawDumpDefinition rawDumpDefinition)
        {
            JObject content;
            // The raw dump shares the connection lock with element reads and writes.
            await _connectionLock.WaitAsync();
            try
            {
                content = await Connection.ReadRawDumpContentAsync(rawDumpDefinition);
            }
            finally
            {
                _connectionLock.Release();
            }

            return new DeviceRawDumpContract
            {
                SerialNumber = SerialNumber,
                TimeStamp = DateTime.UtcNow,
                DefinitionName = rawDumpDefinition.Name,
                Protocol = rawDumpDefinition.Protocol,
                Content = content
            };
        }

        public async Task WriteRawDumpAsync(DeviceRawDumpContract rawDumpContract)
        {
            await _connectionLock.WaitAsync();
            try
            {
                await Connection.WriteRawDumpContentAsync(rawDumpContract.Content);
            }
            finally
            {
                _connectionLock.Release();
            }

            // The device values were replaced, so every element must be read again.
            _readTimestampsByName.Clear();
        }

        public async Task SaveRawDumpToLogsAsync()
        {
            var logDirectory = LogManager.Current.FileLogDirectory ?? Path.GetTempPath();
            var directory = DirectoryHelper.Get(logDirectory).GetDirectory("dumps").Ensure();
            foreach (var definition in Product.RawDumpDefinitions.OrEmpty())
            {
                var contract = await ReadRawDumpAsync(definition);
                // One file per dump definition, named by serial number, definition name and UTC
                // time. The time format avoids colons so the name stays valid as a file name.
                var file = directory.GetFile($"{SerialNumber} {definition.Name} {contract.TimeStamp:yyyy-MM-dd HH-mm-ss}.json");
                file.Write(JsonHelper.ToJson(contract, true));
                this.LogInfo($"Raw dump saved to: \"{file.FullName}\".");
            }
        }

        public IEnumerable<LogItem> GetLogs(string logId, LogColumn[] columns)
        {
            // Without a connection, the result is empty instead of an exception.
            return Connection?.GetLogs(logId, columns) ?? Enumerable.Empty<LogItem>();
        }

        public async Task<bool> IsExportLogEnabled(string productId)
        {
            // Only these two product ids enable export, whatever this device's own product is.
            return productId == "smart_fls" || productId == "sdp_c1";
        }

        /// <summary>
        /// Null unless the device uses a serial connection method. Otherwise null is passed to the
        /// IMC services.
        /// </summary>
        private string SerialPortPath => (Connection?.Method as SerialConnectionMethod)?.Path;

        public async Task<string> GetSmartFlsAlarmLogAsync(CancellationToken ct)
        {
            return await _imcApiServices.GetSmartFlsAlarmLogAsync(SerialPortPath);
        }

        public async Task ReadAndSaveLogAsync(string filePath, ushort fileIndex, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct)
        {
            // Requires a Modbus connection, so the cast throws InvalidCastException otherwise.
            var connection = (ModbusConnection)Connection;
            byte[] data;
            await _connectionLock.WaitAsync();
            try
            {
                // The synchronous file read runs on the thread pool. The connection lock is held
                // for the whole transfer.
                data = await Task.Run(() => connection.ReadFile(connection.ModbusId, fileIndex, recordLength, numberOfRecords, progress, ct));
            }
            finally
            {
                _connectionLock.Release();
            }

            File.WriteAllBytes(filePath, data);
        }

        public async Task<string> GetIoMetaInfoAsync(ushort fileIndex, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct)
        {
            // Both temporary files are deleted in the finally block, even when reading or decoding
            // fails.
            var metaFile = Path.GetTempFileName();
            var decodedFile = Path.GetTempFileName();
            try
            {
                await ReadAndSaveLogAsync(metaFile, fileIndex, recordLength, numberOfRecords, progress, ct);
                await DecodeAndSaveMetaAsync(metaFile, decodedFile);
                return File.ReadAllText(decodedFile);
            }
            finally
            {
                File.Delete(metaFile);
                File.Delete(decodedFile);
            }
        }

        public async Task<bool> HasNewIoUnitAsync()
        {
            return false;
        }

        public async Task SaveIoUnitLogsAsync(string ioMetaInfoText, string folderPath, IProgress<int> progress, CancellationToken ct)
        {
            var directory = DirectoryHelper.Get(folderPath).Ensure();
            directory.GetFile("meta.json").Write(ioMetaInfoText);

            var alarmLog = await _imcApiServices.GetIoAlarmLogAsync(SerialPortPath);
            // Reports 50 after the alarm log and 100 after the blackbox log.
            progress?.Report(50);
            directory.GetFile("alarm_log.csv").Write(alarmLog);

            var blackboxLog = await _imcApiServices.GetIoBlackboxLogAsync(SerialPortPath);
            directory.GetFile("blackbox_log.csv").Write(blackboxLog);
            progress?.Report(100);
        }

        public async Task DecodeAndSavePareoLogFileAsync(string filePath, string decodedFilePath, string logType)
        {
            await _alarmLogServices.DecodePareoLog(filePath, decodedFilePath, logType);
        }

        public async Task DecodeAndSaveMetaAsync(string logDataFilePath, string decodedFilePath)
        {
            await _imcApiConverter.ConvertMetaFileAsync(logDataFilePath, decodedFilePath);
        }

        #endregion

        #region Contract

        public DeviceContract ToContract()
        {
            var contract = new DeviceContract
            {
                Name = Name,
                ProductId = Product?.Id,
                ProductVersion = Product?.Version,
                SerialNumber = SerialNumber,
                IsAnonymous = IsAnonymous,
                AdapterDeviceId = AdapterDevice?.Id,
                Snapshot = _elementsByName.Values
                    .Where(e => e.Definition.IsSnapshotted && e.SnapshottedValue != null)
                    .Select(e => new SnapshottedElementContract { ElementName = e.Name, Value = e.SnapshottedValue })
                    .ToArray(),
                FirmwareUsages = _firmwareUsages.Select(u => u.ToContract()).ToArray()
            };
            // Runs after the device fields are set.
            WriteToContract(contract);
            return contract;
        }

        #endregion

        protected override void OnDispose()
        {
            // Incrementing the generation cancels every scheduled task. Alarms are detached before
            // being disposed, and the base dispose runs last.
            _schedulingGeneration++;
            if (Connection != null)
            {
                Connection.Disconnected -= HandleConnectionDisconnectedAsync;
            }

            foreach (var alarm in _alarms)
            {
                alarm.CurrentCodeChanged -= HandleAlarmCurrentCodeChanged;
                alarm.Dispose();
            }

            _alarms.Clear();
            base.OnDispose();
        }

        [Export]
        private class AlarmFactory : CompositionFactory<Alarm>
        {
            public AlarmFactory() : base(null)
            {
            }
        }
    }
}
