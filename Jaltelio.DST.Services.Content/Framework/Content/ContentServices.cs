/*
 * Finds a content root and an optional DevContent root by walking up from the application base
 * directory and checking each folder for a key file. It then resolves dotted paths against those
 * roots and loads each matching file as a contract through the versioning service. Initialize must
 * run first, because it sets the roots that the other methods read and passes the Settings folder
 * to Config. Files load in parallel, and a file that fails is logged and dropped.
 */
namespace Jaltelio.DST.Framework.Content
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Settings;
    using Logging;
    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Versioning;
    using IO;

    /// <summary>
    /// Registered as one shared instance, so every caller sees the roots that Initialize sets.
    /// </summary>
    [Export(typeof(IContentServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ContentServices : IContentServices, ILoggable
    {
        /// <summary>
        /// Reference to content directory.
        /// </summary>
        private DirectoryInfo contentDirectory;

        /// <summary>
        /// Reference to DevContent directory.
        /// </summary>
        private DirectoryInfo devContentDirectory;

        /// <summary>
        /// Loading data is a versioning task and hence since versioning is in a different assembly, this must be set.
        /// </summary>
        [Import(true)]
        private readonly IVersioningServices versioningServices;

        /// <summary>
        /// Contents must have a specific key file at their root level. This is a precaution to avoid accidentally loading the entire source directory
        /// as content and identify the content folder more easily.
        /// </summary>
        private const string ContentKey = "A187033A-B7AF-4201-BD11-595268D52D9F";

        /// <summary>
        /// Without an argument, both roots are searched for. With an argument, only the main root
        /// is replaced and the dev root keeps its earlier value.
        /// </summary>
        public void Initialize(DirectoryInfo contentDirectory = null)
        {
            if (contentDirectory == null)
            {
                var directory = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
                this.contentDirectory = this.FindContentDirectory(directory, "Content");
                this.devContentDirectory = this.FindContentDirectory(directory, "DevContent");
            }
            else
            {
                this.contentDirectory = contentDirectory;
            }

            // Returning here leaves Config uninitialized when no root is found.
            if (this.contentDirectory == null)
            {
                this.LogError("Unable to locate content root directory.");
                return;
            }

            // Config gets null when the Settings folder is missing, rather than a path that does
            // not exist.
            var settingsDirectory = this.GetContentDirectory("Settings");
            Config.Initialize(null, settingsDirectory.Exists ? settingsDirectory.FullName : null);
        }

        /// <summary>
        /// Checks folderName under the start directory, then under each parent, so the nearest
        /// match wins. A folder counts only if its key file's text equals ContentKey.
        /// </summary>
        public DirectoryInfo FindContentDirectory(DirectoryInfo startDirectory, string folderName)
        {
            for (var dir = startDirectory; dir != null; dir = dir.Parent)
            {
                var contentDir = dir.GetDirectory(folderName);
                if (contentDir.Exists)
                {
                    var keyFile = contentDir.GetFile("JaltelioDSTContentKey");
                    if (keyFile.Exists)
                    {
                        // read and validate the file contents before considering it to be a valid content folder.
                        if (keyFile.ReadAllTextUsingCorrectEncoding() == ContentKey)
                        {
                            // key matches, this must be the content folder.
                            return contentDir;
                        }
                    }
                }
            }

            return null;
        }

        public DirectoryInfo GetContentDirectory(string directoryPath)
        {
            if (directoryPath == null || directoryPath.IsEmpty())
            {
                return null;
            }

            // A dotted path names nested folders, for example "Settings.Maps" resolves to
            // Settings/Maps.
            var path = directoryPath.Split('.');
            // Only the first segment chooses the root. If DevContent has that folder, all later
            // segments resolve inside DevContent, even when they exist only under Content.
            var found = this.devContentDirectory?.GetDirectory(path[0]);
            if (found == null || !found.Exists)
            {
                found = this.contentDirectory.GetDirectory(path[0]);
            }

            for (int x = 1; x < path.Length; x++)
            {
                found = found.GetDirectory(path[x]);
            }

            return found;
        }

        public async Task<TContract[]> ReadContent<TContract>(string directoryPath, bool onlyTopDirectory, string pattern = "*.*") where TContract : class
        {
            if (directoryPath == null)
            {
                return new TContract[0];
            }

            var directory = this.GetContentDirectory(directoryPath);
            // A null, empty or missing directory gives an empty array instead of an exception.
            return directory == null || !directory.Exists ? new TContract[0] : await this.ReadContent<TContract>(directory, onlyTopDirectory, pattern);
        }

        public async Task<TContract[]> ReadContent<TContract>(DirectoryInfo directory, bool onlyTopDirectory, string pattern = "*.*") where TContract : class
        {
            // A null pattern falls back to all files.
            var files = directory.GetFiles(pattern ?? "*.*", onlyTopDirectory ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
            return (await files.InParallel(f =>
            {
                // One bad file becomes null instead of cancelling the batch, and WhereNotNull
                // removes it along with any null the loader returns.
                try
                {
                    return this.versioningServices.LoadContract<TContract>(f);
                }
                catch (System.Exception e)
                {
                    this.LogError("Unexpected error when loading " + typeof(TContract).Name + " from file: " + f.FullName + ". Reason: " + e.Message + ".");
                    return null;
                }
            })).WhereNotNull().ToArray();
        }
    }
}
