using System;

using Newtonsoft.Json.Linq;

using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Settings
{
    /// <summary>
    /// The settings section stored under one property of a shared JSON container.
    /// </summary>
    public class JObjectPropertySettingsSource : ISettingsSource
    {
        private readonly JObject container;
        private readonly string name;

        public JObjectPropertySettingsSource(JObject container, string name)
        {
            this.container = container;
            this.name = name;
        }

        public event EventHandler Changed;

        // A copy: the reader expands variables in place.
        public JObject GetSettings()
        {
            // Locks the shared container itself, so reads by all sources on that container are
            // serialized.
            lock (this.container)
            {
                // Null when no file has a property of this name, or when its value is not an
                // object.
                return this.container[this.name]?.DeepClone() as JObject;
            }
        }

        public void NotifyChanged()
        {
            this.Changed?.Raise(this);
        }
    }
}
