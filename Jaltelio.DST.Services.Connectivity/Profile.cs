/*
 * A named communication profile for one bus and protocol, holding protocol-specific content and a
 * name-keyed set of device elements. It is built either from a deserialized ProfileContract, whose
 * element JSON becomes Modbus or PimMonitor elements according to the profile's protocol, or as a
 * copy of another profile under a new name with cloned elements. Element names are unique within a
 * profile, and adding a duplicate throws ConnectivityException.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jaltelio.DST.Framework.Contracts;
    using Jaltelio.DST.Framework.Domain.Connectivity;

    public class Profile
    {
        /// <summary>
        /// Keyed by element name; the indexer and HasElement read it, and AddDeviceElement guards
        /// it against duplicate names.
        /// </summary>
        private Dictionary<string, ProfileDeviceElement> deviceElements;

        internal Profile(string name, string displayName, BusType bus, ProtocolType protocol, string productId, object content)
        {
            // Only the name is required; display name, product id and content may be null.
            this.Name = name ?? throw new ArgumentNullException("A Communication Profile must always have a name");
            this.DisplayName = displayName;
            this.Bus = bus;
            this.Protocol = protocol;
            this.Content = content;
            this.deviceElements = new Dictionary<string, ProfileDeviceElement>();
            this.ProductId = productId;
        }

        internal Profile(ProfileContract contract, string productId)
            : this(contract.Name, contract.DisplayName, contract.Bus, contract.Protocol, productId, CreateContent(contract))
        {
            // contract.DeviceElements must be non-null, because it is enumerated directly.
            foreach (var elementContract in contract.DeviceElements)
            {
                // Instantiate the right object type based on protocol
                ProfileDeviceElement element = null;
                switch (this.Protocol)
                {
                    case ProtocolType.Modbus:
                        element = new ModbusDeviceElement(elementContract);
                        break;

                    case ProtocolType.PimMonitor:
                        element = new PimMonitorDeviceElement(elementContract);
                        break;

                    // Protocols other than Modbus and PimMonitor produce no elements, so such a
                    // profile ends up with none.
                    default:
                        break;
                }

                // Add device element to profile
                if (element != null)
                {
                    // A duplicate element name in the contract throws here and aborts
                    // construction.
                    this.AddDeviceElement(element);
                }
            }
        }

        internal Profile(Profile otherProfile, string name, string displayName)
            : this(name, displayName, otherProfile.Bus, otherProfile.Protocol, otherProfile.ProductId, otherProfile.Content)
        {
            // Replaces the empty dictionary made by the chained constructor, with each element
            // cloned through ICloneable; Content is the same object as in the source profile.
            this.deviceElements = otherProfile.deviceElements.ToDictionary(p => p.Key, p => (ProfileDeviceElement)((ICloneable)p.Value).Clone());
        }

        public string Name { get; }

        public string DisplayName { get; }

        public BusType Bus { get; }

        public ProtocolType Protocol { get; }

        public string ProductId { get; }

        public object Content { get; }

        public ConnectionPresetContract[] ConnectionPresets { get; }

        public IEnumerable<ProfileDeviceElement> Elements
        {
            get
            {
                return this.deviceElements.Values;
            }
        }

        public ProfileDeviceElement this[string name]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown name, so call HasElement first.
                return this.deviceElements[name];
            }
        }

        /// <summary>
        /// Indicates whether or not a profile contains a given element or not.
        /// </summary>
        /// <param name="elementName">String name of the element being queried.</param>
        /// <returns><code>true</code> if the profile contains the element; <code>false</code> otherwise.</returns>
        public bool HasElement(string elementName)
        {
            return this.deviceElements.ContainsKey(elementName);
        }

        internal void AddDeviceElement(ProfileDeviceElement element)
        {
            if (this.deviceElements.ContainsKey(element.Name))
            {
                throw new ConnectivityException("The profile " + this.Name + " already contain an object with name \"" + element.Name + "\"");
            }

            deviceElements.Add(element.Name, element);
        }

        /// <summary>
        /// Only Modbus profiles get a typed content object; for any other protocol, or when Content
        /// is absent, Profile.Content is null.
        /// </summary>
        private static object CreateContent(ProfileContract contract)
        {
            if (contract.Content == null)
            {
                return null;
            }

            if (contract.Protocol == ProtocolType.Modbus)
            {
                return new ModbusProfileContent(contract.Content.ToObject<ModbusProfileContentContract>());
            }

            return null;
        }
    }
}
