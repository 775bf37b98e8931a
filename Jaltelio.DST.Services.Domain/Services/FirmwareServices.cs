/*
 * Manages firmware packages kept as unpacked folders in memory by id, and sends their files to
 * devices. Startup loading and imports both read meta.json through the versioning services into a
 * package built by the composition factory. An import also unpacks the archive into a fresh folder
 * and then checks checksums, duplicates, version, caller compatibility and signature. It then
 * copies the archive in as package.dfp, registers the package and raises FirmwareImported.
 * Installation picks an application method per file and runs it as one feedback step over Optibus,
 * the IMC API, a PCM001 adapter or the device simulator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Jaltelio.DST.Build;
using Jaltelio.DST.CCI;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Services.Domain.Firmware;
using Jaltelio.DST.Services.Domain.Firmware.Optibus;
using Jaltelio.DST.Utilities;
using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Services.Domain.Services
{
    /// <summary>
    /// Keeps the imported firmware packages (.dfp), one unpacked folder each under the storage's "Firmware" folder
    /// with the package file itself beside its contents, and installs their files by application method.
    /// </summary>
    [Export(typeof(IFirmwareServices), AsSelf = true, LifeStyle = ComponentLifeStyle.Singleton)]
    public class FirmwareServices : IFirmwareServices, ILoggable
    {
        private const string FirmwareFolderName = "Firmware";
        private const string MetaFileName = "meta.json";
        private const string PackageFileName = "package.dfp";
        private const string RootCertificateFileName = "firmware root certificate.cer";
        /// <summary>
        /// Waited before every poll in WaitForImcApiProgressAsync, so the first progress request
        /// comes half a second after the upload call returns.
        /// </summary>
        private static readonly TimeSpan ProgressPollInterval = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Keyed by package id. UpdateFirmwarePackagesAsync and ImportFirmwarePackageAsync add to
        /// it, and RemoveFirmwarePackageAsync takes entries out. Ids must be unique, because Add
        /// throws on a second entry with the same key.
        /// </summary>
        private readonly Dictionary<string, FirmwarePackage> _firmwarePackagesById = new Dictionary<string, FirmwarePackage>();
        /// <summary>
        /// Assigned right after the factory creates the package during an import. Any later failure
        /// in that import leaves this field pointing at the new package, even though the package is
        /// never added to the dictionary.
        /// </summary>
        private FirmwarePackage _currentFirmwarePackage;

        [Export]
        private class FirmwarePackageFactory : CompositionFactory<FirmwarePackage> { }

        [Import(true)]
        private readonly FirmwarePackageFactory _firmwarePackageFactory;

        [Import(true)]
        private readonly IStorageServices _storageServices;

        [Import(true)]
        private readonly IContentServices _contentServices;

        [Import(true)]
        private readonly IVersioningServices _versioningServices;

        [Import(true)]
        private readonly IImcAPIServices _imcApiServices;

        public event EventHandler<FirmwareImportedEventArgs> FirmwareImported;

        public event EventHandler<FirmwareRemovedEventArgs> FirmwareRemoved;

        public async Task InitializeAsync()
        {
            await UpdateFirmwarePackagesAsync();
        }

        /// <summary>
        /// Loads the packages of the store that are not loaded yet.
        /// </summary>
        public async Task UpdateFirmwarePackagesAsync()
        {
            // Folders are matched to loaded packages by full path, so calling this again only
            // loads folders added since.
            foreach (var directory in GetFirmwareFolder().GetDirectoriesOrEmpty())
            {
                if (_firmwarePackagesById.Values.Any(p => p.Directory.FullName == directory.FullName))
                {
                    continue;
                }

                try
                {
                    var firmwarePackage = await LoadFirmwarePackageAsync(directory);
                    // When two folders declare the same id, the first one loaded stays registered.
                    // The later one is logged and left on disk.
                    if (_firmwarePackagesById.ContainsKey(firmwarePackage.Id))
                    {
                        this.LogError($"Multiple firmware packages with the same id: \"{firmwarePackage.Id}\" were found.");
                        continue;
                    }

                    _firmwarePackagesById.Add(firmwarePackage.Id, firmwarePackage);
                }
                catch (Exception ex)
                {
                    // A folder that fails to load is only logged, and the loop goes on with the
                    // next folder.
                    this.LogError(ex, $"Failed to load firmware package from: \"{directory.FullName}\".");
                }
            }
        }

        public IFirmwarePackage GetFirmwarePackage(string firmwarePackageId)
        {
            return _firmwarePackagesById.GetValueOrDefault(firmwarePackageId);
        }

        public IEnumerable<IFirmwarePackage> GetFirmwarePackages()
        {
            // ToArray hands callers a copy, so later imports or removals do not change a sequence
            // they are iterating.
            return _firmwarePackagesById.Values.ToArray();
        }

        /// <summary>
        /// The package of the latest import, also when that import failed on the package's contents.
        /// </summary>
        public IFirmwarePackage GetCurrentFirmwarePackage()
        {
            return _currentFirmwarePackage;
        }

        public IEnumerable<IFirmwarePackage> GetFirmwarePackagesForProduct(string productId)
        {
            return _firmwarePackagesById.Values.Where(p => p.CompatibleProductIds.Contains(productId)).ToArray();
        }

        public async Task<IFirmwarePackage> ImportFirmwarePackageAsync(string filePath, Func<IFirmwarePackage, bool> isCompatible = null, Func<Task<bool>> cancelDialogWarning = null, bool isFactoryResetPackage = false)
        {
            // Every import unpacks into a new uniquely named folder, so a failed or repeated
            // import never mixes files with an existing package.
            var directory = GetFirmwareFolder().GetDirectory(UniqueIdHelper.NewString());
            try
            {
                try
                {
                    ZipFile.ExtractToDirectory(filePath, directory.FullName);
                }
                catch (Exception ex)
                {
                    this.LogError(ex, $"Unable to unpack firmware package: \"{filePath}\".");
                    throw new FirmwareImportFailedException(FirmwareImportFailure.UnableToUnpack);
                }

                FirmwarePackageContract contract;
                try
                {
                    // Meta file reading and package loading share one catch. Either failing is
                    // reported as Invalid, and the details go only to the log.
                    contract = await _versioningServices.LoadContractAsync<FirmwarePackageContract>(directory.GetFile(MetaFileName));
                    _currentFirmwarePackage = _firmwarePackageFactory.Create();
                    await _currentFirmwarePackage.LoadAsync(contract, directory);
                }
                catch (Exception ex)
                {
                    this.LogError(ex, $"Invalid firmware package meta file in: \"{filePath}\".");
                    throw new FirmwareImportFailedException(FirmwareImportFailure.Invalid);
                }

                var firmwarePackage = _currentFirmwarePackage;
                var messages = GetChecksumErrors(contract, directory);
                // A factory reset import also counts as invalid when the package has no factory
                // reset part, even if every checksum matches.
                if (messages.Any() || (isFactoryResetPackage && firmwarePackage.FactoryReset == null))
                {
                    throw new FirmwareImportFailedException(FirmwareImportFailure.Invalid) { Messages = messages };
                }

                if (_firmwarePackagesById.ContainsKey(firmwarePackage.Id))
                {
                    throw new FirmwareImportFailedException(FirmwareImportFailure.Duplicate);
                }

                // This check runs after the duplicate check, so a duplicate is reported as
                // Duplicate even when its version is also too high. For example, a minimum of 3.1
                // against product version 3.0.5 fails with IncompatibleVersion. Version.Parse
                // throws on malformed product text, and the outer catch then deletes the folder
                // and rethrows that exception.
                if (firmwarePackage.MinimumDSTversion > Version.Parse(BuildInfo.ProductVersion))
                {
                    throw new FirmwareImportFailedException(FirmwareImportFailure.IncompatibleVersion);
                }

                if (isCompatible != null && !isCompatible(firmwarePackage))
                {
                    throw new FirmwareImportFailedException(FirmwareImportFailure.Incompatible);
                }

                var rootCertificate = _contentServices.GetContentDirectory("Resources").GetFile(RootCertificateFileName);
                // The signature is checked on the original archive at filePath, not on the
                // unpacked files. Verified continues, and Nonvalid rejects the package. Any other
                // state logs a warning and asks cancelDialogWarning. A false answer cancels the
                // import, while no callback lets it proceed.
                using (var verification = new FirmwarePackageVerification())
                {
                    switch (verification.ValidatePackage(filePath, rootCertificate.FullName))
                    {
                        case FirmwarePackageVerification.PackageState.Verified:
                            break;
                        case FirmwarePackageVerification.PackageState.Nonvalid:
                            throw new FirmwareImportFailedException(FirmwareImportFailure.InvalidPublisherCertificate);
                        default:
                            this.LogWarning($"Firmware package: \"{firmwarePackage.Id}\" is unsigned or could not be verified.");
                            if (cancelDialogWarning != null && !await cancelDialogWarning())
                            {
                                throw new OperationCanceledException();
                            }
                            break;
                    }
                }

                // The archive is kept beside its unpacked contents so ExportFirmwarePackageAsync
                // can copy it back out. File.Copy does not overwrite here, so an archive that
                // already contains a package.dfp makes this throw.
                File.Copy(filePath, directory.GetFile(PackageFileName).FullName);
                _firmwarePackagesById.Add(firmwarePackage.Id, firmwarePackage);
                this.LogInfo($"Imported firmware package: \"{firmwarePackage.Id}\".");

                // The event is raised only after the package is in the dictionary, so handlers
                // already find it through the query methods.
                FirmwareImported.Raise(this, new FirmwareImportedEventArgs(firmwarePackage));
                return firmwarePackage;
            }
            catch
            {
                // Every failure, including the OperationCanceledException from the signature
                // prompt, removes the unpacked folder before the exception propagates unchanged.
                TryDeleteDirectory(directory);
                throw;
            }
        }

        public async Task RemoveFirmwarePackageAsync(string firmwarePackageId)
        {
            // When TryConsumeValue reports no package for the id, nothing is deleted and no event
            // is raised.
            if (!_firmwarePackagesById.TryConsumeValue(firmwarePackageId, out var firmwarePackage))
            {
                return;
            }

            TryDeleteDirectory(firmwarePackage.Directory);
            FirmwareRemoved.Raise(this, new FirmwareRemovedEventArgs(firmwarePackage));
        }

        public async Task ExportFirmwarePackageAsync(string modelId, string filePath)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that is not loaded. The
            // copy overwrites an existing file at filePath.
            var firmwarePackage = _firmwarePackagesById[modelId];
            File.Copy(firmwarePackage.Directory.GetFile(PackageFileName).FullName, filePath, true);
        }

        public async Task InstallFirmwareFileAsync(IFirmwareFile firmwareFile, string port, Dictionary<string, object> fileContext, IDevice device, IInstallFirmwareFeedback feedback)
        {
            // Only FirmwareFile instances work here, and any other IFirmwareFile implementation
            // fails the cast.
            var file = (FirmwareFile)firmwareFile;
            var filePath = file.Package.Directory.GetFile(file.Path).FullName;
            // A FirmwareApplicationMethod stored under "selected-method" wins. Otherwise the
            // file's first listed method is used, and First throws when the file lists none. A
            // null context or a value of another type falls back the same way.
            var method = fileContext?.GetValueOrDefault("selected-method") is FirmwareApplicationMethod selectedMethod
                ? selectedMethod
                : file.ApplicationMethods.First().Method;

            // A simulator receives the whole package, whatever the method or port.
            if (device.IsConnectedToSimulator)
            {
                await feedback.PerformStepAsync(() => device.Simulator.WriteFirmwareAsync(file.Package), true, 1, "WritingSoftwareFileToProduct", file.Path);
                return;
            }

            switch (method)
            {
                case FirmwareApplicationMethod.OptibusIo:
                case FirmwareApplicationMethod.OptibusPS:
                case FirmwareApplicationMethod.OptibusPLC:
                    await feedback.PerformStepAsync(async () =>
                    {
                        // The Optibus connection is disposed when the install finishes or throws.
                        using (var connection = new OptibusConnection(port))
                        {
                            await connection.InstallFirmwareAsync(ToOptibusMethod(method), filePath, feedback);
                        }
                    }, true, 1, "WritingSoftwareFileToProduct", file.Path);
                    break;

                case FirmwareApplicationMethod.Smart_FLS:
                    await feedback.PerformStepAsync(async () =>
                    {
                        await _imcApiServices.UploadFirmwareToSmartFlsAsync(filePath, port);
                        // The upload call only starts the transfer, and progress and errors arrive
                        // through polling until the device reports it is finished.
                        await WaitForImcApiProgressAsync(_imcApiServices.GetSmartFlsProgressAsync, feedback);
                    }, true, 1, "WritingSoftwareFileToProduct", file.Path);
                    break;

                case FirmwareApplicationMethod.Usb:
                    await feedback.PerformStepAsync(async () =>
                    {
                        await _imcApiServices.UploadFirmwareToIoUnit(filePath, port);
                        await WaitForImcApiProgressAsync(_imcApiServices.GetIoFirmwareProgressAsync, feedback);
                    }, true, 1, "WritingSoftwareFileToProduct", file.Path);
                    break;

                case FirmwareApplicationMethod.Pcm001:
                case FirmwareApplicationMethod.CCI:
                case FirmwareApplicationMethod.Pareo_CCI:
                    await feedback.PerformStepAsync(() => FlashPcm001Async(filePath, feedback), true, 1, "WritingSoftwareFileToProduct", file.Path);
                    break;

                default:
                    // An unsupported method is passed to PerformStepAsync as a faulted task
                    // instead of being thrown here, so it goes through the same step handling as
                    // the other methods.
                    await feedback.PerformStepAsync(() => Task.FromException(new NotSupportedException($"Firmware application method: \"{method}\" is not supported.")), true, 1, "WritingSoftwareFileToProduct", file.Path);
                    break;
            }
        }

        private DirectoryInfo GetFirmwareFolder()
        {
            return _storageServices.GetDynamicContentRootFolder().GetDirectory(FirmwareFolderName).Ensure();
        }

        private async Task<FirmwarePackage> LoadFirmwarePackageAsync(DirectoryInfo directory)
        {
            var contract = await _versioningServices.LoadContractAsync<FirmwarePackageContract>(directory.GetFile(MetaFileName));
            var firmwarePackage = _firmwarePackageFactory.Create();
            await firmwarePackage.LoadAsync(contract, directory);
            return firmwarePackage;
        }

        // The SHA-256 of each firmware file and of the factory reset file must match the one in the meta file.
        private string[] GetChecksumErrors(FirmwarePackageContract contract, DirectoryInfo directory)
        {
            // Pairs each firmware file name with its expected hash. The factory reset file joins
            // the list only when its file name is set.
            var checksums = contract.Firmwares.OrEmpty()
                .Select(f => (f.File, f.Sha256))
                .Concat(contract.FactoryReset?.File == null ? new (string, string)[0] : new[] { (contract.FactoryReset.File, contract.FactoryReset.Sha256) });

            var messages = new List<string>();
            foreach (var (fileName, sha256) in checksums)
            {
                var file = directory.GetFile(fileName ?? string.Empty);
                if (!file.Exists)
                {
                    messages.Add($"The file \"{fileName}\" is missing.");
                    continue;
                }

                // A file with no hash in the meta file only has to exist.
                if (sha256 == null)
                {
                    continue;
                }

                using (var hashAlgorithm = SHA256.Create())
                using (var stream = file.OpenRead())
                {
                    // BitConverter gives upper-case bytes separated by dashes, such as "0A-FF-…".
                    // With the dashes removed, a SHA-256 becomes 64 hex characters, and the
                    // case-insensitive compare also accepts lower-case hashes.
                    var hash = BitConverter.ToString(hashAlgorithm.ComputeHash(stream)).Replace("-", string.Empty);
                    if (!string.Equals(hash, sha256, StringComparison.OrdinalIgnoreCase))
                    {
                        messages.Add($"The checksum of the file \"{fileName}\" does not match.");
                    }
                }
            }

            return messages.ToArray();
        }

        private static OptibusFirmwareApplicationMethod ToOptibusMethod(FirmwareApplicationMethod method)
        {
            // Only the three Optibus methods reach this switch from InstallFirmwareFileAsync, so
            // the default branch handles OptibusIo.
            switch (method)
            {
                case FirmwareApplicationMethod.OptibusPS:
                    return OptibusFirmwareApplicationMethod.PS;
                case FirmwareApplicationMethod.OptibusPLC:
                    return OptibusFirmwareApplicationMethod.PLC;
                default:
                    return OptibusFirmwareApplicationMethod.IO;
            }
        }

        private static async Task WaitForImcApiProgressAsync(Func<Task<IResponse>> getProgressAsync, IInstallFirmwareFeedback feedback)
        {
            // Holds the fraction already reported, so each poll adds only the increase. Polls
            // reading 0.25, 0.6 and 1.0 add 0.25, 0.35 and 0.4, which sum to 1.
            var reported = 0.0;
            while (true)
            {
                await Task.Delay(ProgressPollInterval);

                var response = await getProgressAsync();
                // The loop ends only on a finished response, on a response carrying an error, or
                // when the progress call itself throws.
                if (!string.IsNullOrEmpty(response.Error))
                {
                    throw new FirmwareInstallationException(response.Error);
                }

                // A total of zero or less reports progress 0 for that poll.
                var progress = response.Total > 0 ? response.Current / response.Total : 0;
                feedback.AddChildProgress(progress - reported);
                reported = progress;

                if (response.Finished)
                {
                    return;
                }
            }
        }

        private static Task<ScopedInstallFirmwareStepResult> FlashPcm001Async(string filePath, IInstallFirmwareFeedback feedback)
        {
            // Task.Run keeps the blocking PCM001 calls off the caller's thread.
            return Task.Run(() =>
            {
                var pcm001 = new PCM001();
                var devices = pcm001.GetDevices();
                // Exactly one adapter must be connected. Zero or several return an error result
                // with a message key instead of flashing.
                if (devices.Length != 1)
                {
                    return new ScopedInstallFirmwareStepResult(InstallFirmwareFeedbackStatus.Error, devices.Length == 0 ? "NoPcmAdapterConnected" : "MultiplePcmAdaptersConnected");
                }

                var reported = 0.0;
                var result = pcm001.Flash(new PCM001.FlashParams { FlashFilePath = filePath, Device = devices[0].DeviceIndex }, p =>
                {
                    if (!string.IsNullOrEmpty(p.Message))
                    {
                        feedback.AddChildMessage(p.Message);
                    }

                    // The adapter reports percent, so readings of 40 and then 75 add 0.4 and then
                    // 0.35.
                    feedback.AddChildProgress(p.Progress / 100 - reported);
                    reported = p.Progress / 100;
                });

                return new ScopedInstallFirmwareStepResult(result == PCM001.ResultCode.Ok ? InstallFirmwareFeedbackStatus.Success : InstallFirmwareFeedbackStatus.Error);
            });
        }

        /// <summary>
        /// Deletion errors are only logged, so a caller that rethrows after cleanup still raises
        /// its original exception.
        /// </summary>
        private void TryDeleteDirectory(DirectoryInfo directory)
        {
            try
            {
                if (directory.Exists)
                {
                    directory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex, $"Failed to delete firmware package folder: \"{directory.FullName}\".");
            }
        }
    }
}
