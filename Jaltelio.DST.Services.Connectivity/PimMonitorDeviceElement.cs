/*
 * Profile device element for the PimMonitor protocol, holding a property type, key, optional index
 * and range flag read from the element's JSON content. The contract constructor leaves those
 * fields at their defaults when Content is null, and the copy constructor backs the Clone
 * override.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using System;
    using Newtonsoft.Json.Linq;
    using Jaltelio.DST.Framework;
    using Jaltelio.DST.Framework.Contracts;

    public class PimMonitorDeviceElement : ProfileDeviceElement
    {
        public PimMonitorDeviceElement(ProfileDeviceElementContract contract)
            : base(contract.Name)
        {
            var content = contract.Content?.ToObject<PimMonitorProfileDeviceElementContentContract>();
            if (content == null)
            {
                // Without content the element keeps only its name, and Index stays null, so
                // IsIndexed is false.
                return;
            }

            // Get profile contents
            this.PropertyType = content.PropertyType;
            this.Key = content.Key;
            this.Index = content.Index;
            this.IsRange = content.IsRange;
        }

        // Copy version
        public PimMonitorDeviceElement(PimMonitorDeviceElement other)
            : base(other)
        {
            this.PropertyType = other.PropertyType;
            this.Key = other.Key;
            this.Index = other.Index;
            this.IsRange = other.IsRange;
        }

        public bool IsIndexed
        {
            get
            {
                return this.Index != null;
            }
        }

        protected override ProfileDeviceElement Clone()
        {
            return new PimMonitorDeviceElement(this);
        }

        public PimMonitorPropertType PropertyType { get; private set; }

        public string Key { get; private set; }

        public int? Index { get; private set; }

        public bool IsRange { get; private set; }
    }
}
