/*
 * Declares the firmware service and the configuration shapes it uses. The service keeps a set of
 * firmware packages that can be listed, looked up by id or product, imported, exported, removed
 * and updated. It raises events on import and removal. It installs single firmware files on a
 * device while reporting through IInstallFirmwareFeedback. The raw configuration names a dump and
 * a mode, and the reset configuration is a dictionary of values keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework.Firmware
{
    /// <summary>
    /// The numbers are fixed explicitly: Current is 0 and External is 1.
    /// </summary>
    public enum RawConfirationMode
    {
        Current = 0,
        External = 1
    }

    public interface IRawConfiguration
    {
        DeviceRawDumpContract RawDump { get; }
        RawConfirationMode Mode { get; }
        string DumpDefinitionName { get; }
    }

    public interface IResetConfiguration
    {
        /// <summary>
        /// Values are typed as object, so each consumer must cast to the type it expects for a
        /// given key.
        /// </summary>
        IDictionary<string, object> Values { get; }
    }

    public interface IFirmwareServices
    {
        event EventHandler<FirmwareImportedEventArgs> FirmwareImported;
        event EventHandler<FirmwareRemovedEventArgs> FirmwareRemoved;

        Task InitializeAsync();

        IFirmwarePackage GetFirmwarePackage(string firmwarePackageId);
        IEnumerable<IFirmwarePackage> GetFirmwarePackages();
        IFirmwarePackage GetCurrentFirmwarePackage();
        IEnumerable<IFirmwarePackage> GetFirmwarePackagesForProduct(string productId);

        /// <summary>
        /// Both delegates default to null. isCompatible lets the caller judge a package with a
        /// yes-or-no answer, and cancelDialogWarning is an async prompt that yields true or false.
        /// </summary>
        Task<IFirmwarePackage> ImportFirmwarePackageAsync(string filePath, Func<IFirmwarePackage, bool> isCompatible = null, Func<Task<bool>> cancelDialogWarning = null, bool isFactoryResetPackage = false);
        /// <summary>
        /// Installs one file rather than a whole package. fileContext is a mutable dictionary owned
        /// by the caller, so reusing the same instance can carry values between successive file
        /// installations.
        /// </summary>
        Task InstallFirmwareFileAsync(IFirmwareFile firmwareFile, string port, Dictionary<string, object> fileContext, IDevice device, IInstallFirmwareFeedback feedback);
        Task RemoveFirmwarePackageAsync(string firmwarePackageId);
        /// <summary>
        /// Takes a model id rather than a firmware package id.
        /// </summary>
        Task ExportFirmwarePackageAsync(string modelId, string filePath);
        Task UpdateFirmwarePackagesAsync();
    }
}
