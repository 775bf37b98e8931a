/*
 * Thin wrappers that build DirectoryInfo and FileInfo objects from path strings.
 */
using System.IO;

namespace Jaltelio.DST.IO
{
    public static class DirectoryHelper
    {
        public static DirectoryInfo Get(string path)
        {
            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Path.Combine returns subPath alone when subPath is rooted, so the result can lie outside
        /// path.
        /// </summary>
        public static DirectoryInfo Get(string path, string subPath)
        {
            return new DirectoryInfo(Path.Combine(path, subPath));
        }
    }

    public static class FileHelper
    {
        public static FileInfo Get(string path)
        {
            return new FileInfo(path);
        }
    }
}
