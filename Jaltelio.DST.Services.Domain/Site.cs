/*
 * Models a site that can be created from a name and id, loaded from or converted to a
 * SiteContract, and shown to users, with the default site displayed under a localized name. For
 * automation it exposes a "device-ids" property that looks up, when read, the ids of devices
 * belonging to this site.
 */
using System.Linq;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Services;
using Jaltelio.DST.Globalization;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Services.Domain
{
    [Export]
    public class Site : ModelBase, ISite
    {
        [Import(allowDefault: true)] private readonly ILanguageServices languageServices;

        [Import(allowDefault: true)] private readonly IDeviceServices deviceServices;

        [Automated]
        public string Name { get; set; }

        [Automated]
        public string DisplayName => IsDefault ? languageServices.GetString("MyDevices") : Name;

        [Automated]
        public bool IsDefault { get; private set; }

        /// <summary>
        /// Copies Id, Name and IsDefault into a new contract; Load accepts the same shape back.
        /// </summary>
        public SiteContract ToContract()
        {
            var contract = 
                new SiteContract
                {
                    Id = Id,
                    Name = Name,
                    IsDefault = IsDefault
                };
            return contract;
        }

        internal void Create(string id, string name, bool isDefault)
        {
            // Sets the id through the base Create before the site-specific fields.
            Create(id);
            Name = name;
            IsDefault = isDefault;
        }

        internal void Load(SiteContract contract)
        {
            ReadFromContract(contract);
        }

        protected void ReadFromContract(SiteContract contract)
        {
            // Base fields are read first, then the site's own Name and IsDefault.
            base.ReadFromContract(contract);
            Name = contract.Name;
            IsDefault = contract.IsDefault;
        }

        protected void WriteToContract(SiteContract contract)
        {
            base.WriteToContract(contract);
            contract.Name = Name;
            contract.IsDefault = IsDefault;
        }

        protected override void OnSetupAutomationContext()
        {
            base.OnSetupAutomationContext();

            // The lambda runs each time the property is read, so the returned ids reflect the
            // device service at that moment rather than a cached list.
            AutomationContext.WithProperty("device-ids", async () =>
            {
                var devices = await deviceServices.GetDevicesAsync(Id);
                var deviceIds = devices.Select(d => d.Id).ToArray();
                return deviceIds;
            });
        }
    }
}
