using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain.Logs;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework {
    /// <summary>
    /// A device known to the application. It is disposable, so the owner must dispose it when the
    /// device is removed.
    /// </summary>
    public interface IDevice : IModel, IDisposable, IAlertProvider {
        string SiteId { get; }
        string Name { get; }
        /// <summary>
        /// Settable directly; ChangeSerialNumberAsync takes sales code and sales version as well as
        /// the serial number.
        /// </summary>
        string SerialNumber { get; set; }
        bool IsAnonymous { get; }
        bool IsConnecting { get; }
        bool IsDisconnecting { get; }
        bool IsConnected { get; }
        bool IsConnectedToSimulator { get; }
        bool IsPermanent { get; }
        bool IsInExclusiveMode { get; }
        bool IsNewFirmwareAvailable { get; }
        bool ShouldUpdateFirmware { get; }
        bool HasAddedFirmware { get; }
        bool IsAdapter { get; }
        bool IsConnectedAsAdapter { get; }
        bool IsRunning { get; set; }

        IProduct Product { get; }
        IEnumerable<IDeviceElement> Elements { get; }
        IEnumerable<IDeviceElement> ModifiedElements { get; }
        IEnumerable<IAlarm> Alarms { get; }
        IEnumerable<IDeviceFirmwareUsage> FirmwareUsages { get; }
        IDevice AdapterDevice { get; }
        IDeviceSession Session { get; }
        ISimulator Simulator { get; }

        event EventHandler Connected;
        event EventHandler<DeviceDisconnectedEventArgs> Disconnected;
        event EventHandler Renamed;
        event EventHandler ExclusiveModeChanged;

        event EventHandler SessionOpened;
        event EventHandler SessionClosed;

        event EventHandler ProductChanged;
        event EventHandler FirmwareInstallationCompleted;
        event EventHandler FactoryResetCompleted;
        event EventHandler PumpCleaningStarted;
        event EventHandler PumpCleaningFinished;

        IDeviceElement GetElement(string elementName);
        Task<bool> IsExportLogEnabled(string productId);
        void Rename(string newName);
        /// <summary>
        /// All three acceptance flags default to false, so a caller must opt in for exclusive mode,
        /// connecting or disconnecting to count as acceptable.
        /// </summary>
        bool CheckConnectionState(bool isExclusiveModeAccepted = false, bool isConnectingAccepted = false, bool isDisconnectingAccepted = false);
        bool VerifyPassword(string password);
        DeviceContract ToContract();
        Task ReconnectAsync(object connectionMethod);
        Task ReconnectAsync();
        Task UseConnectionAsync(object connection, bool isReconnect);
        Task DisconnectAsync(DeviceDisconnectionReason reason);
        object GetConnectionMethod();
        Task SetupSimulatorAsync();
        /// <summary>
        /// On failure the tuple also carries the names of the elements that were not accepted, so
        /// callers can report them one by one.
        /// </summary>
        Task<(bool successful, IEnumerable<string> failedElementNames)> SubmitEditedValuesAsync(bool overrideExclusiveMode = false);
        /// <summary>
        /// overrideExclusiveMode defaults to false, as it does for SubmitEditedValuesAsync.
        /// </summary>
        Task<bool> UpdateElementsAsync(IEnumerable<string> deviceElementNames, TimeSpan maxDelay, bool overrideExclusiveMode = false);
        /// <summary>
        /// fileContexts holds a separate set of named values for each firmware file in the package.
        /// </summary>
        Task InstallFirmwareAsync(IFirmwarePackage firmwarePackage, string port, Dictionary<IFirmwareFile, Dictionary<string, object>> fileContexts, IInstallFirmwareFeedback feedback);
        Task InitiateAndPerformFactoryResetAsync(string productId);
        Task<bool> IsFactoryResetAvailable(string productId);
        Task InitiateAndPerformClearLogsAsync(string productId);
        bool IsClearLogsAvailable(string productId);
        /// <summary>
        /// This will check the IO Unit's log position (which is the full file index count). Then it will compare
        /// that to the CurrentIoPosition value, which is the last read position. If it is larger than the
        /// last read position, we have a new IOUnit.
        /// </summary>
        Task<bool> HasNewIoUnitAsync();
        /// <summary>
        /// The target defaults to Self unless the caller names another.
        /// </summary>
        Task RaiseEventAsync(string eventName, DeviceEventTarget target = DeviceEventTarget.Self);

        /// <summary>
        /// Returns a nullable bool, so callers must handle null as well as true and false.
        /// </summary>
        bool? EvaluateConditions(IEnumerable<DeviceElementCondition> rootConditions);
        bool? EvaluateConditions(IEnumerable<DeviceElementCondition> rootConditions, ref string message);

        Task<DeviceDump> CreateDumpAsync();
        Task<DeviceRawDumpContract> ReadRawDumpAsync(IDeviceRawDumpDefinition rawDumpDefinition);
        Task WriteRawDumpAsync(DeviceRawDumpContract rawDumpContract);

        Task RequestExclusiveModeAsync(bool exclusiveMode);
        Task InvokeOperationAsync(string operationName, JObject jParameters, bool overrideExclusiveMode);
        Task PerformFirmwareUpgradeAvailabilityAsync();
        Task ReconnectProductAsync();

        Task<bool> IsDriveRunning();

        /// <summary>
        /// Sessions are discarded by default; pass false to keep them across the product change.
        /// </summary>
        Task ChangeProductAsync(IProduct newProduct, bool discardSessions = true);
        Task ChangeSerialNumberAsync(string salesCode, string salesVersion, string serialNumber);

        Task<string> GetSmartFlsAlarmLogAsync(CancellationToken ct);
        /// <summary>
        /// Read the log data from the device's IO Unit and save to a file.
        /// </summary>
        /// <param name="filePath">Path to the file including the '.bin' extension.</param>
        /// <param name="fileIndex">read from the metadata. Will be zero on the first call to read log.</param>
        /// <param name="recordLength">read from the metadata.</param>
        /// <param name="numberOfRecords">
        /// read from the metadata or null if you want to read all the log items in the file from the given file index.
        /// </param>
        /// <param name="progress">0 to 100 percentage</param>
        Task ReadAndSaveLogAsync(string filePath, ushort fileIndex, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct);
        /// <summary>
        /// Takes the same file index, record length and optional record count as
        /// ReadAndSaveLogAsync.
        /// </summary>
        Task<string> GetIoMetaInfoAsync(ushort fileIndex, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct);
        /// <summary>
        /// Read the log data from the device's IO Unit and save to a target directory.
        /// As of now only Decoded files alarm, status & events are saved.
        /// Metadata file ("meta.json"), Log Binary file paths are passed as arguments to the decoder App. Decoder app outputs the decoded csv files in the <paramref name="folderPath"/> directory.
        /// </summary>
        /// <param name="folderPath">Path to the target directory.</param>
        /// <param name="progress">0 to 100 percentage</param>
        Task SaveIoUnitLogsAsync(string ioMetaInfoText, string folderPath, IProgress<int> progress, CancellationToken ct);
        Task DecodeAndSavePareoLogFileAsync(string filePath, string decodedFilePath, string logType);
        Task DecodeAndSaveMetaAsync(string logDataFilePath, string decodedFilePath);
        Task UpdateSnapshottedValuesAsync();
        Task SaveRawDumpToLogsAsync();

        object GetDeviceElementValue(string elementName);

        IEnumerable<LogItem> GetLogs(string logId, LogColumn[] columns);
    }
}
