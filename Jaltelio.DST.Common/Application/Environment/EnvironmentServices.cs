/*
 * Resolves registered path templates into real paths. A template is stored under a variable name.
 * GetPath first replaces %Name% tokens that match an Environment.SpecialFolder member with that
 * folder's path, then expands the remaining %VAR% tokens from environment variables. The
 * special-folder table is built once per instance from the enum's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Application.Environment
{
    [Export(new[] { typeof(IEnvironmentServices) }, LifeStyle = ComponentLifeStyle.Singleton)]
    public class EnvironmentServices : IEnvironmentServices, ILoggable
    {
        // Maps every SpecialFolder member name, such as Desktop, to its path on this machine. A
        // folder with no path on this machine maps to an empty string.
        private Dictionary<string, string> specialFolders =
            typeof(System.Environment.SpecialFolder).GetFields()
            .Where(f => f.IsStatic)
            .ToDictionary(f => f.Name,
                          f => System.Environment.GetFolderPath(
                               (System.Environment.SpecialFolder)f.GetValue(null)))
            ;

        private readonly Dictionary<string, string> pathsByVariable = new Dictionary<string, string>();

        public void RegisterPath(string variable, string path)
        {
            this.LogInfo($"Registering environment path: \"{variable}\" = \"{path}\".");
            // Dictionary.Add throws if the variable is already registered.
            pathsByVariable.Add(variable, path);
        }

        public string GetPath(string variable)
        {
            // An unregistered variable gives null.
            var path = pathsByVariable.GetValueOrDefault(variable);

            if (path is null)
                return null;

            // Special folders are expanded first, so a name that is both a special folder and an
            // environment variable resolves to the folder.
            path = ExpandSpecialFolders(path);
            path = System.Environment.ExpandEnvironmentVariables(path);

            return path;
        }

        private string ExpandSpecialFolders(string path)
        {
            for (int i = 0; i < path.Length - 1; i++)
            {
                if (path[i] != '%')
                    continue;

                for (int j = i + 1; j < path.Length; j++)
                {
                    if (path[j] != '%')
                        continue;

                    // This path element is between two percent characters.
                    // Check if it's a special folder name, and if it is, replace it with the special folder path.
                    var pathElement = path.Substring(i, j - i + 1);
                    // Each % at i is paired with every later %. For "%ApplicationData%\Tool", i=0
                    // and j=16 give "%ApplicationData%", which is replaced everywhere in the
                    // string. Names not in the table stay for ExpandEnvironmentVariables.
                    if (specialFolders.TryGetValue(pathElement.Trim('%'), out var specialFolderPath))
                        path = path.Replace(pathElement, specialFolderPath);
                }
            }

            return path;
        }
    }
}
