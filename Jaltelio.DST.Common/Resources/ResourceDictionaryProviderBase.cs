using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;

namespace Jaltelio.DST.Resources
{
    /// <summary>
    /// Provides the resource dictionaries of the assembly of the derived class, given by their paths in the assembly.
    /// </summary>
    public abstract class ResourceDictionaryProviderBase : IResourceDictionaryProvider
    {
        #region IResourceDictionaryProvider Implementation

        public IEnumerable<Uri> GetResourceDictionaryUris()
        {
            // GetType() returns the derived class, so the URIs point into the assembly that
            // declares the override, not into this one.
            var assemblyName = this.GetType().Assembly.GetName().Name;
            return this.GetLocalResourcePaths().Select(path => new Uri($"{PackUriHelper.UriSchemePack}://application:,,,/{assemblyName};component/{path}", UriKind.Absolute)).ToArray();
        }

        public virtual int GetPriority()
        {
            return 0;
        }

        #endregion
        #region To Override

        protected abstract IEnumerable<string> GetLocalResourcePaths();

        #endregion
    }
}
