using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Build;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.FactoryModel.Composition;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.IO;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Services.Domain.Firmware.Optibus;
using Jaltelio.DST.Services.Storage;
using Jaltelio.DST.Utilities;
using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    /// <summary>
    /// Keeps the imported firmware packages (.dfp), each unpacked in a folder of its own under the user data,
    /// and installs their files on devices with the application method each file names.
    /// </summary>
    [Export(typeof(IFirmwareServices), LifeStyle = ComponentLifeStyle.Singleton)]
    internal class FirmwareServices : IFirmwareServices, ILoggable
    {
        private const string MetaFileName = "meta.json";

        private readonly List<FirmwarePackage> _packages = new List<FirmwarePackage>();

        [Import(true)] private readonly StorageServices _storageServices = null;
        [Import(true)] private readonly IContentServices _contentServices = null;
        [Import(true)] private readonly IVersioningServices _versioningServices = null;
        [Import(true)] private readonly FirmwarePackageFactory _packageFactory = null;
        [Import(allowDefault: true)] private readonly IImcAPIServices _imcApiServices = null;

        public event EventHandler<FirmwareImportedEventArgs> FirmwareImported;
        public event EventHandler<FirmwareRemovedEventArgs> FirmwareRemoved;

        private DirectoryInfo PackagesFolder => _storageServices.GetUserDataRootFolder().GetDirectory("Firmware").Ensure();

        public async Task InitializeAsync()
        {
            await UpdateFirmwarePackagesAsync();
        }

        public async Task UpdateFirmwarePackagesAsync()
        {
            _packages.Clear();
            foreach (var folder in PackagesFolder.GetDirectoriesOrEmpty())
            {
                try
                {
                    _packages.Add(await LoadPackageAsync(folder));
                }
                catch (Exception ex)
                {
                    this.LogError($"Unable to load firmware package from: \"{folder.FullName}\". Reason: {ex.Message}");
                }
            }
        }

        private async Task<FirmwarePackage> LoadPackageAsync(DirectoryInfo folder)
        {
            var contract = await _versioningServices.LoadContractAsync<FirmwarePackageContract>(folder.GetFile(MetaFileName));
            var package = _packageFactory.Create();
            await package.LoadAsync(contract, folder);
            return package;
        }

        public IFirmwarePackage GetFirmwarePackage(string firmwarePackageId) => _packages.FirstOrDefault(p => p.Id == firmwarePackageId);

        public IEnumerable<IFirmwarePackage> GetFirmwarePackages() => _packages.ToArray();

        public IFirmwarePackage GetCurrentFirmwarePackage() => _packages.OrderByDescending(p => p.CreationDate).FirstOrDefault();

        public IEnumerable<IFirmwarePackage> GetFirmwarePackagesForProduct(string productId) =>
            _packages.Where(p => p.CompatibleProductIds.OrEmpty().Contains(productId)).ToArray();

        public async Task<IFirmwarePackage> ImportFirmwarePackageAsync(string filePath, Func<IFirmwarePackage, bool> isCompatible = null, Func<Task<bool>> cancelDialogWarning = null, bool isFactoryResetPackage = false)
        {
            var certificate = _contentServices.GetContentDirectory("Resources").GetFiles("*.cer").FirstOrDefault();
            using (var verification = new FirmwarePackageVerification())
            {
                var state = certificate == null ? FirmwarePackageVerification.PackageState.Unverified : verification.ValidatePackage(filePath, certificate.FullName);
                if (state != FirmwarePackageVerification.PackageState.Verified)
                {
                    this.LogWarning($"Firmware package: \"{filePath}\" is {state}.");
                    if (cancelDialogWarning == null || !await cancelDialogWarning())
                    {
                        throw new FirmwareImportFailedException(FirmwareImportFailure.InvalidPublisherCertificate);
                    }
                }
            }

            var folder = PackagesFolder.GetDirectory(UniqueIdHelper.NewString());
            FirmwarePackage package;
            try
            {
                ZipFile.ExtractToDirectory(filePath, folder.FullName);
                package = await LoadPackageAsync(folder);
            }
            catch (Exception ex)
            {
                this.LogError($"Unable to unpack firmware package: \"{filePath}\". Reason: {ex.Message}");
                DeleteFolder(folder);
                throw new FirmwareImportFailedException(FirmwareImportFailure.UnableToUnpack);
            }

            var failure = _packages.Any(p => p.Id == package.Id) ? FirmwareImportFailure.Duplicate
                : isCompatible != null && !isCompatible(package) ? FirmwareImportFailure.Incompatible
                : package.MinimumDSTversion > Version.Parse(BuildInfo.AssemblyVersion) ? FirmwareImportFailure.IncompatibleVersion
                : (FirmwareImportFailure?)null;
            if (failure.HasValue)
            {
                DeleteFolder(folder);
                throw new FirmwareImportFailedException(failure.Value);
            }

            _packages.Add(package);
            this.LogInfo($"Firmware package imported: \"{package.DisplayName}\".");
            FirmwareImported.Raise(this, new FirmwareImportedEventArgs(package));
            return package;
        }

        public async Task RemoveFirmwarePackageAsync(string firmwarePackageId)
        {
            var package = _packages.FirstOrDefault(p => p.Id == firmwarePackageId);
            if (package == null)
            {
                return;
            }

            _packages.Remove(package);
            DeleteFolder(package.Directory);
            FirmwareRemoved.Raise(this, new FirmwareRemovedEventArgs(package));
        }

        public async Task ExportFirmwarePackageAsync(string modelId, string filePath)
        {
            var package = _packages.First(p => p.Id == modelId);
            File.Delete(filePath);
            ZipFile.CreateFromDirectory(package.Directory.FullName, filePath);
        }

        public async Task InstallFirmwareFileAsync(IFirmwareFile firmwareFile, string port, Dictionary<string, object> fileContext, IDevice device, IInstallFirmwareFeedback feedback)
        {
            var filePath = Path.Combine(((FirmwareFile)firmwareFile).Package.Directory.FullName, firmwareFile.Path);
            var method = firmwareFile.ApplicationMethods.First();

            if (device.IsConnectedToSimulator)
            {
                await device.Simulator.WriteFirmwareAsync(((FirmwareFile)firmwareFile).Package);
                return;
            }

            switch (method.Method)
            {
                case FirmwareApplicationMethod.OptibusIo:
                case FirmwareApplicationMethod.OptibusPS:
                case FirmwareApplicationMethod.OptibusPLC:
                    var optibusMethod = method.Method == FirmwareApplicationMethod.OptibusIo ? OptibusFirmwareApplicationMethod.IO
                        : method.Method == FirmwareApplicationMethod.OptibusPS ? OptibusFirmwareApplicationMethod.PS : OptibusFirmwareApplicationMethod.PLC;
                    await new OptibusConnection(port).InstallFirmwareAsync(optibusMethod, filePath, feedback);
                    break;

                case FirmwareApplicationMethod.Smart_FLS:
                    await _imcApiServices.UploadFirmwareToSmartFlsAsync(filePath, port);
                    await WaitForProgressAsync(_imcApiServices.GetSmartFlsProgressAsync, feedback);
                    break;

                case FirmwareApplicationMethod.Usb:
                    await _imcApiServices.UploadFirmwareToIoUnit(filePath, port);
                    await WaitForProgressAsync(_imcApiServices.GetIoFirmwareProgressAsync, feedback);
                    break;

                default:
                    throw new FirmwareInstallationException($"The application method: {method.Method} is not supported by this installation.");
            }
        }

        private static async Task WaitForProgressAsync(Func<Task<IResponse>> getProgressAsync, IInstallFirmwareFeedback feedback)
        {
            while (true)
            {
                var response = await getProgressAsync();
                if (!string.IsNullOrEmpty(response.Error))
                {
                    throw new FirmwareInstallationException(response.Error);
                }

                if (response.Total > 0)
                {
                    feedback.AddChildMessage($"{response.Current} / {response.Total}");
                }

                if (response.Finished)
                {
                    return;
                }

                await Task.Delay(500);
            }
        }

        private void DeleteFolder(DirectoryInfo folder)
        {
            if (folder.Exists)
            {
                folder.Delete(true);
            }
        }

        [Export]
        private class FirmwarePackageFactory : CompositionFactory<FirmwarePackage>
        {
        }
    }
}
