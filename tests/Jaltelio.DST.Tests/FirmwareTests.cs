/*
 * Runs the firmware services of a fully scanned container against a local package server and a
 * throwaway user-data root. The tests cover importing, listing, exporting and removing packages,
 * refused imports, an install on a simulated device, an install that ends in an error, downloading
 * the newest packages from the server, and a drive-recovery call. The first StartAsync starts the
 * shared package server once per process and rewrites the process-wide settings so that the
 * server's storage URL replaces the shipped one. MakePackage builds a fresh .dfp zip for each
 * case, and Feedback records the steps an installation reports back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Jaltelio.DST.Application.Environment;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Framework.Domain.Connectivity;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Ioc.Extensions;
using Jaltelio.DST.Presentation.ViewServices;
using Jaltelio.DST.Services.Connectivity;
using Jaltelio.DST.Services.Simulation;
using Jaltelio.DST.Services.Domain.Firmware.Optibus;
using Jaltelio.DST.Settings;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// Every package MakePackage builds lists this id as its one compatible product.
        /// </summary>
        private const string ProductId = "concertor_6020";

        // The outside programs' settings as shipped, pointed at the stand-ins of this test run (the settings are process-wide).
        private static readonly DirectoryInfo servedFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "dst-package-server-" + Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Lazy runs the server start and the settings rewrite once, on the first read of Value.
        /// Its default mode lets only one caller run the factory, and concurrent callers get the
        /// same server.
        /// </summary>
        private static readonly Lazy<PackageServer.PackageServer> packageServer = new Lazy<PackageServer.PackageServer>(() =>
        {
            servedFolder.Create();
            var server = new PackageServer.PackageServer(servedFolder.FullName);
            var shipped = CommonServicesTests.FindContent().GetDirectory("Settings");
            // Initialize is called twice. The first call reads the shipped settings folder. The
            // second reads a new folder holding firmware.json, whose Application section is the
            // shipped one with its URL setting pointed at the server's storage URL.
            Config.Initialize(null, shipped.FullName);

            // Only the Application section is carried over. The cast requires settings.json to
            // hold an object under that key.
            var application = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(shipped.FullName, "settings.json")))["Application"];
            application["ArtifactoryUrl"] = server.StorageUrl;
            // A GUID in the folder name keeps separate processes from sharing or overwriting each
            // other's settings.
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dst-firmware-settings-" + Guid.NewGuid().ToString("N")));
            File.WriteAllText(Path.Combine(directory.FullName, "firmware.json"), new JObject { ["Application"] = application }.ToString());
            Config.Initialize(null, directory.FullName);
            return server;
        });

        private static async Task<IContainer> StartAsync(string userDataRoot)
        {
            // Reading Value forces the server and settings setup before any service built below
            // can read settings.
            _ = packageServer.Value;
            var builder = new ContainerBuilder();
            // Components come from scanning the assemblies whose names match the pattern.
            builder.RegisterCatalog(new ComponentCatalogBuilder().ScanApplication("^Jaltelio.*$").Build());
            var container = builder.Build();

            var contentServices = container.Resolve<IContentServices>();
            // Content is initialized first, because the language strings below are loaded from one
            // of its folders.
            contentServices.Initialize(CommonServicesTests.FindContent());
            container.Resolve<IEnvironmentServices>().RegisterPath("user-data-root", userDataRoot);
            container.Resolve<ILanguageServices>().Initialize(typeof(LanguageStrings), contentServices.GetContentDirectory("Languages"));

            // Each service's InitializeAsync is awaited before the next one starts.
            await container.Resolve<IProductServices>().InitializeAsync();
            await container.Resolve<ISiteServices>().InitializeAsync();
            await container.Resolve<IFirmwareServices>().InitializeAsync();
            await container.Resolve<ISimulationServices>().InitializeAsync();
            return container;
        }

        // A package as the package tools make it: meta.json (versioned) and one firmware file, no signature.
        internal static string MakePackage(string folder, string name, string method = "OptibusIo", string sha256 = null, string minimumDstVersion = "1.0.0", JObject resetConfiguration = null)
        {
            // Using the name as the firmware bytes gives each package distinct content and a
            // distinct hash.
            var firmware = Encoding.ASCII.GetBytes($"firmware of {name}");
            // By default, sha256 is the hash of the firmware bytes in hex. BitConverter gives
            // dash-separated uppercase pairs, such as AB-01, and removing the dashes gives AB01.
            // Callers pass 64 zeros to make the stated hash disagree with the file.
            var meta = new JObject
            {
                ["version"] = "1.0",
                ["data"] = new JObject
                {
                    ["name"] = name,
                    ["version"] = "1.0.0",
                    ["creationDate"] = "2024-05-01T00:00:00Z",
                    ["compatibleProducts"] = new JArray(ProductId),
                    ["minimumDSTversion"] = minimumDstVersion,
                    ["firmwares"] = new JArray(new JObject
                    {
                        ["file"] = "firmware.bin",
                        ["sha256"] = sha256 ?? BitConverter.ToString(SHA256.Create().ComputeHash(firmware)).Replace("-", string.Empty),
                        ["version"] = 1,
                        ["methods"] = new JArray(method)
                    })
                }
            };

            // The key is written only when a configuration is given, so other packages have no
            // resetConfiguration at all.
            if (resetConfiguration != null)
            {
                meta["data"]["resetConfiguration"] = resetConfiguration;
            }

            // The folder is created first, since opening a new zip in a folder that does not exist
            // throws.
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".dfp");
            // Create mode refuses to overwrite an existing file, so each name must be new within
            // its folder.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Each entry's stream is disposed before the next entry is created. An archive in
                // Create mode allows only one entry to be open for writing at a time.
                using (var writer = new StreamWriter(zip.CreateEntry("meta.json").Open()))
                {
                    writer.Write(meta.ToString());
                }

                using (var stream = zip.CreateEntry("firmware.bin").Open())
                {
                    stream.Write(firmware, 0, firmware.Length);
                }
            }

            return path;
        }

        // Records the steps of an installation as the firmware wizard's page shows them.
        private sealed class Feedback : IInstallFirmwareFeedback
        {
            /// <summary>
            /// EndStep appends to this list and BeginStep does nothing, so it holds one status for
            /// each ended step.
            /// </summary>
            public readonly List<InstallFirmwareFeedbackStatus> Steps = new List<InstallFirmwareFeedbackStatus>();

            public IDialogServices DialogServices => null;
            public bool IsMeasuring => false;
            /// <summary>
            /// Turns true as soon as any ended step reported Error.
            /// </summary>
            public bool IsFaulted => Steps.Contains(InstallFirmwareFeedbackStatus.Error);
            public double Progress { get; set; }

            /// <summary>
            /// Progress is the running sum of AddProgress amounts; the simulated install expects it
            /// to reach exactly 1.
            /// </summary>
            public void AddProgress(double amount) => Progress += amount;
            public void BeginStep(bool isMajor, string messageStringId, params object[] args) { }
            public void EndStep(InstallFirmwareFeedbackStatus status, string messageStringId = null, params object[] args) => Steps.Add(status);
            public void AddChildMessage(string childMessageStringId, params object[] args) { }
            public void AddChildProgress(double amount) { }
        }

        [Fact]
        public async Task ImportedPackagesAreListedKeptExportedAndRemoved()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                // The reset configuration names an element twice: the later value is kept.
                var reset = new JObject { ["values"] = new JArray(new JObject { ["element"] = "MaxSpeed", ["value"] = 1 }, new JObject { ["element"] = "MaxSpeed", ["value"] = 2 }) };
                // The package is written under root, so the finally block removes it too.
                var file = MakePackage(Path.Combine(root, "in"), "6020-181", resetConfiguration: reset);
                string id;
                using (var container = await StartAsync(root))
                {
                    var firmware = container.Resolve<IFirmwareServices>();
                    var imported = new List<string>();
                    firmware.FirmwareImported += (s, e) => imported.Add(e.FirmwarePackage.Id);

                    var package = await firmware.ImportFirmwarePackageAsync(file);
                    id = package.Id;
                    Assert.Equal(new[] { id }, imported);
                    Assert.Equal(new[] { id }, firmware.GetFirmwarePackagesForProduct(ProductId).Select(p => p.Id));
                    Assert.Empty(firmware.GetFirmwarePackagesForProduct("pim_001"));
                    Assert.Equal(id, firmware.GetCurrentFirmwarePackage().Id);
                    // The second MaxSpeed entry, with value 2, replaces the first, and it compares
                    // equal to the long 2.
                    Assert.Equal(2L, package.ResetConfiguration.Values["MaxSpeed"]);

                    // The import's checks leave the package file closed.
                    File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                }

                using (var container = await StartAsync(root))
                {
                    var firmware = container.Resolve<IFirmwareServices>();
                    // After a restart the package is listed again, read back from the user-data
                    // root.
                    Assert.Equal(new[] { id }, firmware.GetFirmwarePackages().Select(p => p.Id));

                    var exported = Path.Combine(root, "exported.dfp");
                    await firmware.ExportFirmwarePackageAsync(id, exported);
                    // Exporting must reproduce the imported file byte for byte.
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(exported));

                    var removed = new List<string>();
                    firmware.FirmwareRemoved += (s, e) => removed.Add(e.FirmwarePackage.Id);
                    await firmware.RemoveFirmwarePackageAsync(id);
                    Assert.Equal(new[] { id }, removed);
                    Assert.Empty(firmware.GetFirmwarePackages());
                }

                using (var container = await StartAsync(root))
                {
                    // The removal is still in effect after another restart.
                    Assert.Empty(container.Resolve<IFirmwareServices>().GetFirmwarePackages());
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task ImportRefusesPackagesThatFailACheck()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await StartAsync(root))
                {
                    var firmware = container.Resolve<IFirmwareServices>();
                    var folder = Path.Combine(root, "in");

                    // Runs an import that must throw FirmwareImportFailedException and returns the
                    // reason it carries. The optional compatibility check is passed straight
                    // through.
                    async Task<FirmwareImportFailure> FailureOf(string path, Func<IFirmwarePackage, bool> isCompatible = null) =>
                        (await Assert.ThrowsAsync<FirmwareImportFailedException>(() => firmware.ImportFirmwarePackageAsync(path, isCompatible))).Failure;

                    // A stated hash that disagrees with the firmware file is reported as Invalid.
                    Assert.Equal(FirmwareImportFailure.Invalid, await FailureOf(MakePackage(folder, "wrong-checksum", sha256: new string('0', 64))));

                    var notAZip = Path.Combine(folder, "not-a-zip.dfp");
                    File.WriteAllText(notAZip, "not a package");
                    // A file that cannot be opened as a zip is reported as UnableToUnpack.
                    Assert.Equal(FirmwareImportFailure.UnableToUnpack, await FailureOf(notAZip));

                    Assert.Equal(FirmwareImportFailure.IncompatibleVersion, await FailureOf(MakePackage(folder, "future", minimumDstVersion: "99.0.0")));
                    // The refused package is still reported as current afterwards, with its
                    // minimum version parsed to 99.0.0.
                    Assert.Equal(new Version(99, 0, 0), firmware.GetCurrentFirmwarePackage().MinimumDSTversion);

                    var package = MakePackage(folder, "pump");
                    // A compatibility callback that returns false makes the import fail as
                    // Incompatible.
                    Assert.Equal(FirmwareImportFailure.Incompatible, await FailureOf(package, p => false));

                    // An unsigned package asks the user, who may decline.
                    var asked = 0;
                    // The third argument answers the question asked for an unsigned package. The
                    // first answer is false (1 > 1), so the import is cancelled with
                    // OperationCanceledException. The second is true (2 > 1), so the next call
                    // imports.
                    await Assert.ThrowsAsync<OperationCanceledException>(() => firmware.ImportFirmwarePackageAsync(package, null, async () => ++asked > 1));
                    await firmware.ImportFirmwarePackageAsync(package, null, async () => ++asked > 1);
                    Assert.Equal(2, asked);
                    // Importing the same package again is refused as Duplicate.
                    Assert.Equal(FirmwareImportFailure.Duplicate, await FailureOf(package));

                    Assert.Single(firmware.GetFirmwarePackages());
                    // Only one package folder exists under Firmware, so the refused and cancelled
                    // imports stored nothing.
                    Assert.Single(new DirectoryInfo(Path.Combine(root, "Firmware")).GetDirectories());
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task InstallOnASimulatedDeviceWritesThePackageToTheSimulator()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await StartAsync(root))
                {
                    var products = container.Resolve<IProductServices>();
                    await products.CreateProduct(products.GetProductMeta(ProductId), "Default");
                    var name = Guid.NewGuid().ToString("N");
                    // A random simulator name keeps this simulator apart from those of other runs.
                    var simulator = await container.Resolve<ISimulationServices>().CreateSimulatorAsync(name, ProductId);
                    // The connection is marked simulated and names the simulator and its serial
                    // number, so the device generated from it talks to that simulator.
                    var method = new SerialConnectionMethod { IsSimulated = true, SerialNumber = simulator.SerialNumber, SimulatorName = name, BusType = BusType.Serial, Protocol = ProtocolType.Modbus };
                    var devices = container.Resolve<IDeviceServices>();
                    var device = await devices.GenerateDeviceAsync(products.GetProductMeta(ProductId), BusType.Serial, ProtocolType.Modbus, method, System.Threading.CancellationToken.None);

                    var package = await container.Resolve<IFirmwareServices>().ImportFirmwarePackageAsync(MakePackage(Path.Combine(root, "in"), "6030-180"));
                    var feedback = new Feedback();
                    await device.InstallFirmwareAsync(package, null, null, feedback);

                    // The install must report exactly one ended step, with Success, and progress
                    // adding up to exactly 1.
                    Assert.Equal(InstallFirmwareFeedbackStatus.Success, Assert.Single(feedback.Steps));
                    Assert.Equal(1, feedback.Progress);
                    // The simulator must hold the very package instance that was installed.
                    Assert.Same(package, await simulator.ReadFirmwareAsync());
                    // The device records a single firmware usage, under the installed package's
                    // id.
                    Assert.Equal(package.Id, device.FirmwareUsages.Single().FirmwareId);

                    // The device and simulator are deleted while the container is still alive.
                    await devices.DeleteAllDevicesAsync();
                    await container.Resolve<ISimulationServices>().DeleteSimulatorAsync(simulator);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task OptibusInstallEndsInTheLicenceError()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await StartAsync(root))
                {
                    var products = container.Resolve<IProductServices>();
                    var product = await products.CreateProduct(products.GetProductMeta(ProductId), "Default");
                    var device = await container.Resolve<IDeviceServices>().CreateDeviceAsync("drive", "1", null, false, product, false);
                    var firmware = container.Resolve<IFirmwareServices>();
                    // The package lists OptibusPS as its install method, which sends the install
                    // to the port-based path below.
                    var package = await firmware.ImportFirmwarePackageAsync(MakePackage(Path.Combine(root, "in"), "6030-180", "OptibusPS"));

                    var feedback = new Feedback();
                    // Installing on a port reports a single ended step, with Error.
                    await firmware.InstallFirmwareFileAsync(package.FirmwareFiles.Single(), "COM3", null, device, feedback);
                    Assert.Equal(InstallFirmwareFeedbackStatus.Error, Assert.Single(feedback.Steps));

                    // A direct connection on the same port is refused with the ERR_INVALID_KEY
                    // code.
                    var refusal = Assert.Throws<OptibusConnectionException>(() => new OptibusConnection("COM3"));
                    Assert.Equal(DriveSupport.DriveSupport.ErrCodeIndex.ERR_INVALID_KEY, refusal.ErrCode);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task LatestPackagesOfThePackageServerAreDownloadedAndImported()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await StartAsync(root))
                {
                    // The test writes packages straight into the folder the package server serves.
                    var repository = servedFolder.FullName;
                    // Three packages are published: one in a latest_version folder, one in a
                    // version folder, and one under another product number. Only 6030-180 and the
                    // zipped pcm-001 end up imported.
                    MakePackage(Path.Combine(repository, "6030", "180", "latest_version"), "6030-180");
                    MakePackage(Path.Combine(repository, "6030", "180", "1.0.0"), "6030-180-old");
                    MakePackage(Path.Combine(repository, "9999", "latest_version"), "other-product");
                    var zipped = MakePackage(Path.Combine(root, "zip"), "pcm-001");
                    Directory.CreateDirectory(Path.Combine(repository, "Pcm001", "latest_version"));
                    // A zip holding a .dfp under packages/ is also accepted, and the package
                    // inside it is imported.
                    using (var zip = ZipFile.Open(Path.Combine(repository, "Pcm001", "latest_version", "pcm 001.zip"), ZipArchiveMode.Create))
                    {
                        zip.CreateEntryFromFile(zipped, "packages/pcm-001.dfp");
                    }

                    var firmware = container.Resolve<IFirmwareServices>();
                    // Each downloaded package file is handed to the firmware service's import.
                    var state = await container.Resolve<IArtifactorySoftwareService>().ImportFirmwarePackageAsync(f => firmware.ImportFirmwarePackageAsync(f), new Progress<int>());

                    Assert.Equal(IArtifactorySoftwareService.State.Success, state);
                    // Package ids have the form name (version). They are sorted so that the
                    // comparison does not depend on import order.
                    Assert.Equal(new[] { "6030-180 (1.0.0)", "pcm-001 (1.0.0)" }, firmware.GetFirmwarePackages().Select(p => p.Id).OrderBy(i => i));
                    // The download folder under the user-data root is gone once the import
                    // finishes.
                    Assert.False(Directory.Exists(Path.Combine(root, "DST artifactory download")));

                    // Packages imported before are no failure; a package that is refused is.
                    Assert.Equal(IArtifactorySoftwareService.State.Success, await container.Resolve<IArtifactorySoftwareService>().ImportFirmwarePackageAsync(f => firmware.ImportFirmwarePackageAsync(f), new Progress<int>()));
                    // A published package with a wrong hash is refused on the next run, which
                    // turns the whole run's state to Failed.
                    MakePackage(Path.Combine(repository, "6020", "181", "latest_version"), "6020-181", sha256: new string('0', 64));
                    Assert.Equal(IArtifactorySoftwareService.State.Failed, await container.Resolve<IArtifactorySoftwareService>().ImportFirmwarePackageAsync(f => firmware.ImportFirmwarePackageAsync(f), new Progress<int>()));
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task ImcApiProgramAnswersADriveRecovery()
        {
            var root = DeviceTests.NewUserDataRoot();
            try
            {
                using (var container = await StartAsync(root))
                {
                    // The IMC API client stops the imc_api it started when the container is disposed.
                    var imcApi = container.Resolve<IImcAPIServices>();
                    // Initialize starts the external program. The recovery call may throw until
                    // that program answers, so failed calls are retried.
                    imcApi.Initialize();
                    string message = null;
                    // Up to 50 attempts, 200 ms apart after each exception, which allows about ten
                    // seconds. A null returned without an exception is retried at once, with no
                    // delay.
                    for (var attempt = 0; message == null && attempt < 50; attempt++)
                    {
                        try
                        {
                            message = await imcApi.BrickedDriveRecoveryAsync("COM3");
                        }
                        catch (Exception)
                        {
                            await Task.Delay(200);
                        }
                    }

                    // A successful recovery answers with an empty string, not null.
                    Assert.Equal(string.Empty, message);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
