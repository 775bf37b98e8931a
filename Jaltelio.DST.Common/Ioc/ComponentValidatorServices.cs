/*
 * Checks the resource folder at initialization. A null or missing folder only logs an error, and
 * in developer mode every file below the folder, at any depth, is logged at debug level.
 */
using System.IO;

using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Checks at start-up that the resources the components rely on are present.
    /// </summary>
    [Export(typeof(IComponentValidatorServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ComponentValidatorServices : IComponentValidatorServices, ILoggable
    {
        public void Initialize(DirectoryInfo resourceFolder, bool isDeveloperMode = false)
        {
            if (resourceFolder == null || !resourceFolder.Exists)
            {
                // No exception is thrown, so start-up goes on even without the folder.
                this.LogError($"The resource folder \"{resourceFolder?.FullName}\" does not exist.");
                return;
            }

            if (isDeveloperMode)
            {
                foreach (var file in resourceFolder.GetFiles("*", SearchOption.AllDirectories))
                    this.LogDebug($"Resource: \"{file.FullName}\".");
            }
        }
    }
}
