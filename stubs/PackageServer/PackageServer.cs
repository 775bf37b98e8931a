// Stand-in for the Artifactory package server that ArtifactorySoftwareService downloads firmware packages from.
// It serves a folder as one repository through the two calls the service makes: the storage API
// (GET /artifactory/api/storage/<repo>/<path>: a folder's children, a file's download URI and size) and the
// download (GET /artifactory/<repo>/<path>). It listens on 127.0.0.1 only. The access token the service sends
// (header X-JFrog-Art-Api) is taken as it comes: the real server's token check is not reproduced here.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PackageServer
{
    public class PackageServer : LoopbackHttpServer
    {
        private readonly string rootFolder;
        private readonly string repository;

        /// <summary>
        /// Only the one named repository is served, and requests for any other repository get 404,
        /// whereas a real server holds many repositories.
        /// </summary>
        public PackageServer(string rootFolder, int port = 0, string repository = "software-deployed-local")
            : base(port)
        {
            this.rootFolder = Path.GetFullPath(rootFolder);
            this.repository = repository;
            this.Start();
        }

        // The storage API address of the repository, as the program's setting names it.
        public string StorageUrl => $"http://127.0.0.1:{this.Port}/artifactory/api/storage/{this.repository}";

        public static void Main(string[] args)
        {
            var root = args.Length > 0 ? args[0] : ".";
            using (var server = new PackageServer(root, args.Length > 1 ? int.Parse(args[1]) : 8081))
            {
                Console.WriteLine($"Serving {server.rootFolder} at {server.StorageUrl}; press Enter to stop.");
                Console.ReadLine();
            }
        }

        protected override byte[] ErrorBody(Exception e, out string contentType)
        {
            contentType = "application/json";
            return Encoding.UTF8.GetBytes(new JObject { ["errors"] = new JArray(new JObject { ["status"] = 500, ["message"] = e.Message }) }.ToString());
        }

        protected override void Handle(HttpListenerContext context)
        {
            var storagePrefix = $"/artifactory/api/storage/{this.repository}";
            var downloadPrefix = $"/artifactory/{this.repository}";
            var requestPath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimEnd('/');

            if (requestPath.StartsWith(storagePrefix, StringComparison.Ordinal))
            {
                var itemPath = requestPath.Substring(storagePrefix.Length);
                var localPath = this.GetLocalPath(itemPath);
                // Real Artifactory also returns fields such as created and lastModified, and
                // checksums for files. This stub gives only repo, path and uri, plus children for
                // a folder or downloadUri and size for a file.
                var item = new JObject
                {
                    ["repo"] = this.repository,
                    ["path"] = itemPath.Length == 0 ? "/" : itemPath,
                    ["uri"] = $"http://127.0.0.1:{this.Port}{storagePrefix}{Escape(itemPath)}"
                };

                if (Directory.Exists(localPath))
                {
                    item["children"] = new JArray(
                        Directory.GetDirectories(localPath).Select(d => new JObject { ["uri"] = "/" + Uri.EscapeDataString(Path.GetFileName(d)), ["folder"] = true })
                        .Concat(Directory.GetFiles(localPath).Select(f => new JObject { ["uri"] = "/" + Uri.EscapeDataString(Path.GetFileName(f)), ["folder"] = false })));
                }
                else if (File.Exists(localPath))
                {
                    item["downloadUri"] = $"http://127.0.0.1:{this.Port}{downloadPrefix}{Escape(itemPath)}";
                    item["size"] = new FileInfo(localPath).Length;
                }
                else
                {
                    this.NotFound(context);
                    return;
                }

                Reply(context, 200, Encoding.UTF8.GetBytes(item.ToString()), "application/json");
            }
            else if (requestPath.StartsWith(downloadPrefix + "/", StringComparison.Ordinal) && File.Exists(this.GetLocalPath(requestPath.Substring(downloadPrefix.Length))))
            {
                Reply(context, 200, File.ReadAllBytes(this.GetLocalPath(requestPath.Substring(downloadPrefix.Length))), "application/octet-stream");
            }
            else
            {
                this.NotFound(context);
            }
        }

        private string GetLocalPath(string itemPath)
        {
            var localPath = Path.GetFullPath(Path.Combine(this.rootFolder, itemPath.TrimStart('/')));
            return localPath.StartsWith(this.rootFolder, StringComparison.Ordinal) ? localPath : this.rootFolder + Path.DirectorySeparatorChar + "..invalid";
        }

        private static string Escape(string itemPath) => string.Join("/", itemPath.Split('/').Select(Uri.EscapeDataString));

        private void NotFound(HttpListenerContext context)
        {
            Reply(context, 404, Encoding.UTF8.GetBytes(new JObject { ["errors"] = new JArray(new JObject { ["status"] = 404, ["message"] = "Unable to find item" }) }.ToString()), "application/json");
        }
    }
}
