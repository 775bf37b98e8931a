/*
 * Defines how callers locate content roots, resolve dotted folder paths and load a folder's files
 * as typed contract arrays.
 */
namespace Jaltelio.DST.Framework.Content
{
    using System.IO;
    using System.Threading.Tasks;

    public interface IContentServices
    {
        void Initialize(DirectoryInfo contentDirectory = null);

        DirectoryInfo FindContentDirectory(DirectoryInfo startDirectory, string folderName);

        DirectoryInfo GetContentDirectory(string directoryPath);

        /// <summary>
        /// Callers going through this interface read the whole subtree by default.
        /// </summary>
        Task<TContract[]> ReadContent<TContract>(string directoryPath, bool onlyTopDirectory = false, string pattern = "*.*")
            where TContract : class;

        Task<TContract[]> ReadContent<TContract>(DirectoryInfo contentDirectory, bool onlyTopDirectory = false, string pattern = "*.*")
            where TContract : class;
    }
}
