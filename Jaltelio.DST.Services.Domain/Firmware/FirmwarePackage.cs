/*
 * Builds an in-memory firmware package from its deserialized contract and the directory it was
 * read from. LoadAsync copies the scalar fields and converts each contract list into domain
 * objects. It also creates the reset configuration, raw configuration and factory reset sections
 * through private exported factories; each section's Load reads files relative to Directory and
 * logs using Name. A section that fails to load is logged and left null, and the rest of the
 * package still loads. After loading, the package can report the device element names its
 * conditions refer to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.FactoryModel.Composition;
namespace Jaltelio.DST.Services.Domain.Firmware
{
    [Export]
    public class FirmwarePackage : IFirmwarePackage, IEventHandlerProvider, ILoggable
    {
        #region Factories

        /// <summary>
        /// The three sections come from these factories, which are imported below, instead of being
        /// constructed with new.
        /// </summary>
        [Export]
        private class ResetConfigurationFactory : CompositionFactory<ResetConfiguration> { }

        [Export]

        private class RawConfigurationFactory : CompositionFactory<RawConfiguration> { }

        [Export]
        private class FactoryResetFactory : CompositionFactory<FactoryReset> { }

        #endregion

        #region Imports

        [Import(true)]
        private readonly ResetConfigurationFactory _resetConfigurationFactory;

        [Import(true)]
        private readonly RawConfigurationFactory _rawConfigurationFactory;

        [Import(true)]
        private readonly FactoryResetFactory _factoryResetFactory;

        #endregion

        #region Properties

        /// <summary>
        /// Id and DisplayName produce the same text. For example, Name "Main" with no version in
        /// the contract gives "Main (0.0)".
        /// </summary>
        public string Id => $"{Name} ({Version})";

        public string DisplayName => $"{Name} ({Version})";

        public DirectoryInfo Directory { get; private set; }


        public DateTime CreationDate { get; set; }



        public string Name { get; private set; }

        public string Version { get; private set; }



        public string Description { get; private set; }

        public bool IsExclusiveModeRequired { get; private set; }

        public string SuccessMessageStringId { get; private set; }

        public string ErrorMessageStringId { get; private set; }

        public IEnumerable<string> CompatibleProductIds { get; private set; }

        public Version MinimumDSTversion { get; private set; }

        public IEnumerable<IFirmwareFile> FirmwareFiles { get; private set; }

        public IEnumerable<DeviceElementCondition> Conditions { get; private set; }

        public IEnumerable<DeviceElementCondition> NotificationConditions { get; private set; }


        public ResetConfiguration ResetConfiguration { get; private set; }

        public RawConfiguration RawConfiguration { get; private set; }

        public FactoryReset FactoryReset { get; private set; }

        public DeviceEventHandlerDefinition[] EventHandlers { get; private set; }

        public DeviceSequenceDefinition[] Sequences { get; private set; }

        public Dictionary<FirmwarePackageEventOccasion, IDeviceEvent[]> Events { get; private set; }

        IResetConfiguration IFirmwarePackage.ResetConfiguration => ResetConfiguration;

        IRawConfiguration IFirmwarePackage.RawConfiguration => RawConfiguration;

        IFactoryReset IFirmwarePackage.FactoryReset => FactoryReset;

        #endregion
        public async Task LoadAsync(FirmwarePackageContract contract, DirectoryInfo directory)
        {
            // Directory and Name must be set before the Setup calls below, because each section's
            // Load finds its files through Directory and puts Name in its warnings.
            Directory = directory;

            Name = contract.Name;

            // A missing version becomes "0.0", the string form of a two-part Version.
            Version = contract.Version ?? new System.Version(0, 0).ToString();
            CreationDate = contract.CreationDate;
            Description = contract.Description;
            IsExclusiveModeRequired = contract.IsExclusiveModeRequired;
            SuccessMessageStringId = contract.SuccessMessage;
            ErrorMessageStringId = contract.ErrorMessage;
            // When the package name starts with 6030, the listed 6020 product id is replaced by
            // its 6030 counterpart. Other ids, and all products of other packages, pass through
            // unchanged.
            CompatibleProductIds = (from p in contract.CompatibleProducts.OrEmpty()
                                    select p == "concertor_6020" && Name.StartsWith("6030") ? "concertor_6030" : p).ToArray();
            // An absent or unparseable version falls back to 0.0.0, so MinimumDSTversion is never
            // null after loading.
            MinimumDSTversion = System.Version.TryParse(contract.MinimumDSTversion, out var v) ? v : new System.Version(0, 0, 0);
            FirmwareFiles = (from c in contract.Firmwares.OrEmpty()
                             select new FirmwareFile(this, c)).ToArray();
            Conditions = (from c in contract.Conditions.OrEmpty()
                          select new DeviceElementCondition(c)).ToArray();
            NotificationConditions = (from n in contract.NotificationConditions.OrEmpty()
                                      select new DeviceElementCondition(n)).ToArray();
            SetupResetConfiguration(contract.ResetConfiguration);
            SetupRawConfiguration(contract.RawConfiguration);
            SetupFactoryReset(contract.FactoryReset);
            EventHandlers = (from c in contract.EventHandlers.OrEmpty()
                             select new DeviceEventHandlerDefinition(c)).ToArray();
            Sequences = (from c in contract.Sequences.OrEmpty()
                         select new DeviceSequenceDefinition((IProduct)null, c)).ToArray();
            // Each event arrives as a JSON token and is parsed here into a DeviceEvent, grouped
            // under its occasion key.
            Events = contract.Events.OrEmpty().ToDictionary(p => p.Key, p => (from t in p.Value
                                                                              select new DeviceEvent(DeviceEventContract.FromJToken(t))).Cast<IDeviceEvent>().ToArray());


        }

        public void SetMinimumDSTVersion(string version)
        {
            // Uses the same parsing rule as LoadAsync: unparseable input resets the minimum to
            // 0.0.0.
            MinimumDSTversion = System.Version.TryParse(version, out var v) ? v : new System.Version(0, 0, 0);
        }



        private void SetupFactoryReset(FactoryResetContract contract)
        {
            // A missing or empty factory-reset section leaves FactoryReset null without logging
            // anything.
            if (contract == null || contract.IsEmpty())
            {
                return;
            }
            try
            {
                // The property is assigned only after Load succeeds. An exception from Load, such
                // as one for a missing file name, is logged, and FactoryReset stays null.
                var factoryReset = _factoryResetFactory.Create();
                factoryReset.Load(this, contract);
                FactoryReset = factoryReset;
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to setup factory reset in firmware: \"{Name}\". Reason: {ex.Message}");
            }

        }

        private void SetupRawConfiguration(RawConfigurationContract contract)
        {
            // Unlike the factory reset, a raw configuration that is present but empty is still
            // loaded.
            if (contract == null)
            {
                return;
            }
            try
            {
                var rawConfiguration = _rawConfigurationFactory.Create();
                rawConfiguration.Load(this, contract);
                RawConfiguration = rawConfiguration;
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to setup raw configuration in firmware: \"{Name}\". Reason: {ex.Message}");
            }
        }

        private void SetupResetConfiguration(ResetConfigurationContract contract)
        {
            if (contract == null)
            {
                return;
            }
            try
            {
                // Follows the same pattern: the property is assigned after a successful Load, and
                // a failure only logs an error.
                var resetConfiguration = _resetConfigurationFactory.Create();
                resetConfiguration.Load(this, contract);
                ResetConfiguration = resetConfiguration;
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to setup reset configuration in firmware: \"{Name}\". Reason: {ex.Message}");
            }
        }


        public bool Validate(out string[] messages)
        {
            messages = new string[] { };
            return true;
        }

        public IEnumerable<string> GetReferencedDeviceElementNames()
        {
            // The HashSet drops names that more than one condition references. Conditions and
            // NotificationConditions are null until LoadAsync runs, so call this only after
            // loading.
            var names = new HashSet<string>();
            foreach (var condition in Conditions)
            {
                names.AddRange(condition.GetReferencedDeviceElementNames());
            }
            foreach (var condition in NotificationConditions)
            {
                names.AddRange(condition.GetReferencedDeviceElementNames());
            }
            return names;
        }
    }
}
