/*
 * Builds a component catalog by loading assemblies and reading the ExportAttribute of each of
 * their types through ComponentDefinition.FromType. ScanApplication and AddAssembly can be chained
 * and called repeatedly. The assembly set keeps any assembly from being read twice, and Build
 * hands the current definitions to a new catalog. Load and read errors are logged as warnings and
 * skipped, so one bad assembly or type does not stop the scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Collects the <see cref="ExportAttribute"/> classes of assemblies into a catalog.
    /// </summary>
    public class ComponentCatalogBuilder : ILoggable
    {
        //  Methods
        //
        /// <summary>
        /// Adds the assemblies of the program's folder (and those already loaded) whose names match the pattern.
        /// </summary>
        public ComponentCatalogBuilder ScanApplication(
            string assemblyNamePattern)
        {
            // IsMatch searches without anchors, so a pattern like "DST" matches any file or
            // assembly name that contains it, ignoring case.
            var regex = new Regex(assemblyNamePattern, RegexOptions.IgnoreCase);
            var directory = AppDomain.CurrentDomain.BaseDirectory;

            foreach (var path in Directory.GetFiles(directory, "*.dll").Concat(Directory.GetFiles(directory, "*.exe")))
            {
                if (!regex.IsMatch(Path.GetFileNameWithoutExtension(path)))
                    continue;

                try
                {
                    // Loading by AssemblyName goes through the runtime's normal binding instead of
                    // loading the file by path.
                    AddAssembly(Assembly.Load(AssemblyName.GetAssemblyName(path)));
                }
                catch (Exception e)
                {
                    this.LogWarning($"Unable to load assembly \"{path}\" for scanning. Reason: {e.Message}");
                }
            }

            // Assemblies that are already loaded and match by assembly name are added as well,
            // which covers those not found as files in the base directory; dynamic assemblies are
            // excluded.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && regex.IsMatch(assembly.GetName().Name))
                    AddAssembly(assembly);
            }

            return this;
        }

        public ComponentCatalogBuilder AddAssembly(
            Assembly assembly)
        {
            // A repeated call for the same assembly, for example from both loops of
            // ScanApplication, returns early without adding its definitions again.
            if (assemblies.Contains(assembly))
                return this;

            assemblies.Add(assembly);

            foreach (var type in GetLoadableTypes(assembly))
            {
                try
                {
                    var definition = ComponentDefinition.FromType(type);
                    if (definition != null && typeof(object).IsAssignableFrom(type)) // throws for a type whose base classes cannot load (WPF under Mono)
                        definitions.Add(definition);
                }
                catch (Exception e)
                {
                    this.LogWarning($"Unable to read the export of type \"{type.FullName}\". Reason: {e.Message}");
                }
            }

            return this;
        }

        public IComponentCatalog Build()
        {
            return new ComponentCatalog(definitions);
        }


        //  Implementation
        //
        private IEnumerable<Type> GetLoadableTypes(
            Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that need assemblies not available here (e.g. WPF under Mono) are left out.
                return e.Types.Where(t => t != null);
            }
        }


        //  Fields
        //
        private readonly HashSet<Assembly> assemblies = new HashSet<Assembly>();
        private readonly List<ComponentDefinition> definitions = new List<ComponentDefinition>();
    }
}
