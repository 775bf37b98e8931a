using System.Diagnostics;
using System.Reflection;

namespace Jaltelio.DST.Build
{
    /// <summary>
    /// Run-time mechanism to access information about the assembly that was built.
    /// </summary>
    public class BuildInfo
    {
        private const string _fallbackVersion = "1.19.0.0";

        /// <summary>
        /// Read once at type initialization, so both version properties read the file of the
        /// assembly holding this class, not the caller's.
        /// </summary>
        private static string _assemblyLocation = Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// The project file version. This typically does not change with each build.
        /// </summary>
        public static string AssemblyVersion => FileVersionInfo.GetVersionInfo(_assemblyLocation).FileVersion;

        /// <summary>
        /// Constants are copied into referencing assemblies at compile time, so those assemblies
        /// must be rebuilt after a change.
        /// </summary>
        public const string Configuration = "Release";

        /// <summary>
        /// The product version, typically uses semantic versioning and matches the release version, e.g. 1.1.5-beta.1
        /// </summary>
        public static string ProductVersion => FileVersionInfo.GetVersionInfo(_assemblyLocation).ProductVersion;
    }
}
