/*
 * Pulls the newest firmware packages from an Artifactory server and hands each one to a
 * caller-supplied import function. ImportFirmwarePackageAsync drives a fixed sequence. It reads
 * the API token, walks the repository tree from the configured URL, and keeps only files under the
 * listed "latest_version" paths. It then downloads them into a fresh GUID-named subfolder, unpacks
 * .dfp entries from any .zip files, and imports every .dfp found there. The token is kept in a
 * field between steps, so the traversal and download helpers depend on it being set first.
 * Progress runs from 0 to 50 while downloading and from 50 to 100 while importing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Content;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Framework.Storage;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Services
{
    /// <summary>
    /// Registered as a singleton, so one instance and its _token field serve every import call.
    /// </summary>
    [Export(new[] { typeof(IArtifactorySoftwareService) }, AsSelf = true, LifeStyle = ComponentLifeStyle.Singleton)]
    public class ArtifactorySoftwareService : IArtifactorySoftwareService, ILoggable
    {
        private static readonly string _downloadFolder = "DST artifactory download";
        private static string _artifactoryUrl => Settings.SettingsRoot<ApplicationSettings>._.ArtifactoryUrl;
        // A leaf is kept only if its path contains one of these fragments as a substring, so files
        // in deeper folders below a listed path also match.
        private static readonly string[] _validPaths = new[] { "/6030/180/latest_version", "/6030/090/latest_version", "/6020/181/latest_version", "/6020/091/latest_version", "/6020/182/latest_version", "/6020/092/latest_version", "/2960/180/latest_version", "/2960/180/latest_version", "/4220/011/latest_version", "/4220/090/latest_version", "/4220/611/latest_version", "/4220/690/latest_version", "/4230/010/latest_version", "/4230/610/latest_version", "/4320/011/latest_version", "/4320/091/latest_version", "/DCM711/PumpModule/latest_version", "/Pcm001/latest_version" };
        // Set at the start of each import and then read by GetNode and DownloadFile, which send it
        // only to the configured server.
        private string _token;
        [Import(true)]
        private readonly IStorageServices _storageServices;

        [Import(true)]
        private readonly IContentServices _contentServices;

        public ArtifactorySoftwareService()
        {
        }

        // Returns a State instead of throwing: cancellation maps to Canceled, and any other
        // exception maps to Failed after logging.
        public async Task<IArtifactorySoftwareService.State> ImportFirmwarePackageAsync(Func<string, Task<IFirmwarePackage>> ImportFirmwarePackageAsyncFunc, IProgress<int> progress, CancellationToken ct = default(CancellationToken))
        {
            progress.Report(0);
            _token = GetArtifactoryToken();
            var guid = Guid.NewGuid().ToString();
            // Creating both folders here makes their FullName paths available before the try
            // block, so the finally clause can always delete the root.
            var downloadRootDirectory = _storageServices.GetDynamicContentRootFolder().GetDirectory(_downloadFolder).Ensure();
            var downloadFolder = downloadRootDirectory.GetDirectory(guid).Ensure();
            try
            {
                this.LogDebug("Removing download artifactory download folder");
                // Deleting the root also deletes the GUID folder that was just ensured, which is
                // why the next step recreates it.
                TryRemoveTemporaryFolderAsync(downloadRootDirectory.FullName);

                this.LogDebug("Creating download artifactory download folder");
                CreateTemporaryFolder(downloadFolder.FullName);

                this.LogDebug("Searching for files in artifactory");
                // The tree walk and leaf lookups use the _token set above.
                var leafNodes = GetLeafNodes(_artifactoryUrl, ct);

                this.LogDebug("Finding latest version files in artifactory");
                var latestNodes = ExtractLeafNodes(leafNodes);

                this.LogDebug("Downloading files from artifactory");
                DownloadFiles(latestNodes, downloadFolder.FullName, progress, ct);

                this.LogDebug("Extracting packages to firmware folder");
                ExtractPackages(downloadFolder.FullName);

                this.LogDebug("Importing firmware packages");
                await ImportPackagesAsync(ImportFirmwarePackageAsyncFunc, downloadFolder.FullName, progress, ct);
                return IArtifactorySoftwareService.State.Success;
            }
            catch (OperationCanceledException)
            {
                this.LogDebug("Cancel request was invoked");
                return IArtifactorySoftwareService.State.Canceled;
            }
            catch (Exception)
            {
                this.LogError("Exiting downloading procedure due to exception");
                return IArtifactorySoftwareService.State.Failed;
            }
            finally
            {
                this.LogDebug("Removing download artifactory download folder");
                TryRemoveTemporaryFolderAsync(downloadRootDirectory.FullName);
            }
        }

        private string GetArtifactoryToken()
        {
            var path = Path.Combine(_contentServices.GetContentDirectory("Resources").ToString(), "artifactory token.bin");
            // The file holds Base64 text that is decoded to bytes and read back as UTF-8 to form
            // the token.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(path)));
        }

        private async Task ImportPackagesAsync(Func<string, Task<IFirmwarePackage>> ImportFirmwarePackageAsyncFunc, string downloadFolder, IProgress<int> progress, CancellationToken ct = default(CancellationToken))
        {
            var allPackages = GetAllDfpFiles(downloadFolder);
            var packageCache = new Stack<String>(allPackages);
            // Import fills the upper half of the progress range. For example, with 4 packages the
            // increment is 12.5, so the reports are 62, 75, 87 and 100. With no packages the loop
            // never runs and only 100 is reported.
            var increment = 50D / packageCache.Count;
            var progressVal = 50D;
            var isAnyRejected = false;
            while (packageCache.Count > 0)
            {
                var path = packageCache.Pop();
                var retries = 0;
                // Each package gets up to three attempts. A success or a Duplicate failure leaves
                // the loop early, before retries is incremented, so only three failed attempts in
                // a row bring it to 3.
                while (retries < 3)
                {
                    ct.ThrowIfCancellationRequested();
                    try
                    {
                        await ImportFirmwarePackageAsyncFunc(path);
                        break;
                    }
                    catch (FirmwareImportFailedException e) when (e.Failure == FirmwareImportFailure.Duplicate)
                    {
                        // Imported before: nothing to retry.
                        break;
                    }
                    catch (Exception)
                    {
                        this.LogError("Imported firmware package " + path + " was rejected.");
                        // A short pause before the next attempt. Only a cancellation check at the
                        // top of the loop can cut the retries short.
                        await Task.Delay(100);
                        this.LogError(String.Format("Retrying to add package (Retry no: {0})", retries));
                    }
                    retries++;
                }
                // One rejected package does not stop the others. The flag is checked after all
                // packages have been tried.
                isAnyRejected |= retries == 3;
                // Stops adding once 100 is reached, so floating-point drift cannot push the report
                // past it.
                progressVal += progressVal < 100 ? increment : 0;
                progress.Report((int)progressVal);
            }
            progress.Report(100);
            if (isAnyRejected)
            {
                // This makes the caller report Failed even though the other packages were
                // imported.
                throw new InvalidOperationException("A firmware package was rejected on every attempt.");
            }
        }

        private List<string> GetAllDfpFiles(string downloadFolder)
        {
            // This lists only the top level of the folder, where downloaded and extracted .dfp
            // files both land.
            return Directory.GetFiles(downloadFolder, "*.dfp")
                   .ToList();
        }

        private void CreateTemporaryFolder(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        private void RemoveTemporaryFolder(string downloadFolder)
        {
            Directory.Delete(downloadFolder, true);
        }

        // Errors are swallowed and logged, so a locked or missing folder does not end the import
        // or hide its result.
        private async void TryRemoveTemporaryFolderAsync(string downloadFolder)
        {
            try
            {
                RemoveTemporaryFolder(downloadFolder);
            }
            catch
            {
                this.LogError("Could not remove temporary download folder");
            }
        }

        private void DownloadFiles(List<Node> nodes, string downloadFolder, IProgress<int> progress, CancellationToken ct = new CancellationToken())
        {
            double val = 0;
            // Download fills the lower half of the progress range. For example, with 4 files the
            // reports are 12, 25, 37 and 50. With none, only the final 50 is reported.
            double increment = 50D / nodes.Count;
            foreach (var node in nodes)
            {
                ct.ThrowIfCancellationRequested();

                DownloadFile(node.DownloadUri, downloadFolder);
                val += increment;
                progress.Report((int)val);
            }
            progress.Report(50);

        }

        private void ExtractPackages(string downloadFolder, CancellationToken ct = new CancellationToken())
        {
            // Each matching entry is written flat into the download folder under its bare entry
            // name. Entries with the same name, from any archive, overwrite one another.
            Directory.GetFiles(downloadFolder, "*.zip").ToList()
                .ForEach(zipFile =>
                {
                    using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Read))
                    {
                        archive.Entries.ForEach(entry =>
                        {
                            ct.ThrowIfCancellationRequested();
                            // This is a substring test, so ".dfp" anywhere in the entry path
                            // qualifies, not just as the extension.
                            if (entry.FullName.Contains(".dfp"))
                            {
                                entry.ExtractToFile(Path.Combine(downloadFolder, entry.Name), true);
                                this.LogDebug("Extracting: " + entry.FullName);
                            }
                        });
                    };
                });
        }

        private void DownloadFile(string url, string downloadFolder)
        {
            Uri uri = new Uri(url);
            // The name is the last segment of the URI path, with any '%' left in it replaced by a
            // space.
            string filename = Path.GetFileName(uri.LocalPath)
                .Replace("%", " ");
            using (WebClient client = new WebClient())
            {
                // The API key header is added only when the URI's scheme, host and port match the
                // configured server, so download links that point elsewhere get no token.
                if (IsArtifactoryUri(uri))
                {
                    client.Headers.Add("X-JFrog-Art-Api", _token);
                }

                string savePath = Path.Combine(downloadFolder, filename);
                client.DownloadFile(uri, savePath);
                this.LogDebug("Downloaded: " + filename);
            }
        }

        private List<Node> ExtractLeafNodes(List<Node> leafs)
        {
            var allowedExtesions = new List<String> { ".dfp", ".zip" };
            // The extension check is exact and case-sensitive, so only ".dfp" and ".zip" pass.
            var latestNodes = leafs.Where(l => l.Path.Contains("latest_version")
                                               && allowedExtesions.Any(e => e == Path.GetExtension(l.Path)))
                                   .ToList();
            var validNodes = latestNodes.Where(l => _validPaths.Any(v => l.Path.Contains(v)))
                                        .ToList();
            validNodes.ForEach(l => this.LogDebug("Latest version file: " + l));
            return validNodes;
        }

        private List<Node> GetLeafNodes(string baseUrl, CancellationToken ct = new CancellationToken())
        {
            // Child URIs are appended to the parent's URI as plain strings. For example, "base" +
            // "/6030" gives "base/6030", so each child URI is expected to carry its own leading
            // separator.
            Func<string, string, string> Url = (b, c) => b + c;
            // This is a depth-first walk using a stack of folder URLs that starts at the base URL.
            // Each popped folder costs one request, and each file child costs another request to
            // fetch its full metadata, such as DownloadUri and Size.
            var urls = new Stack<string>();
            List<Node> leafNodes = new List<Node>();
            urls.Push(baseUrl);
            while (urls.Any())
            {
                ct.ThrowIfCancellationRequested();
                // pop url
                var fUrl = urls.Pop();
                var node = GetNode(fUrl);
                // push folders
                node.Children.Where(c => c.Folder).ToList().ForEach(c =>
                {
                    urls.Push(Url(node.Uri, c.Uri));
                });

                var leafs = node.Children.Where(c => !c.Folder).Select(c => GetNode(Url(node.Uri, c.Uri))).ToList();

                // Save leaf files
                leafNodes.AddRange(leafs);

                leafs.ForEach(l => this.LogDebug("File found: " + l));
            }

            return leafNodes;
        }

        private Node GetNode(string url)
        {
            // Every node request is a GET whose JSON body is mapped onto Node. A non-success
            // response throws from GetResponse and ends the import as Failed.
            WebRequest request = WebRequest.Create(url);
            if (IsArtifactoryUri(request.RequestUri))
            {
                request.Headers.Add("X-JFrog-Art-Api", _token);
            }

            request.ContentType = "application/json";
            request.Method = "GET";
            using (var webResponse = request.GetResponse())
            {
                using (var reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject<Node>(reader.ReadToEnd());
                }
            }
        }

        private static bool IsArtifactoryUri(Uri uri)
        {
            var baseUri = new Uri(_artifactoryUrl);
            // UriComponents.SchemeAndServer compares scheme, host and port, ignoring case. A
            // relative or null URI never matches.
            return uri != null && uri.IsAbsoluteUri
                && Uri.Compare(uri, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        // This mirrors the JSON that the server returns for both folders and files. Folder
        // responses fill Children, and file responses fill DownloadUri and Size.
        private class Node
        {
            public string Repo { get; set; }
            public string Path { get; set; }
            public string Created { get; set; }
            public string LastModified { get; set; }
            public string LastUpdated { get; set; }
            public string Uri { get; set; }
            public List<Child> Children { get; set; }
            public int Size { get; set; }

            public string DownloadUri { get; set; }

            public override string ToString()
            {
                // GetFileName keeps the text after the last slash. For example, "filename:
                // x/y/b.zip (120)" becomes "b.zip (120)".
                return System.IO.Path.GetFileName($"filename: {DownloadUri} ({Size})");
            }

            /// <summary>
            /// A folder entry found in a parent's Children. Folder decides whether it is walked
            /// further or fetched as a file.
            /// </summary>
            public class Child
            {
                public string Uri { get; set; }
                public bool Folder { get; set; }

                public override string ToString()
                {
                    return Uri.ToString();
                }
            }
        }
    }
}
