/*
 * Holds two package sections that FirmwarePackage loads through factories. RawConfiguration
 * records a mode and a dump definition name, and reads a raw device dump from the package
 * directory only in External mode. ResetConfiguration collects element-to-value pairs, first from
 * the inline contract values and then from an optional file, keyed by element name.
 */
using System.Collections.Generic;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Versioning;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    [Export]
    public class RawConfiguration : IRawConfiguration, ILoggable
    {
        [Import(true)]
        private readonly IVersioningServices versioningServices;

        public DeviceRawDumpContract RawDump { get; private set; }

        public RawConfirationMode Mode { get; private set; }

        public string DumpDefinitionName { get; private set; }

        public void Load(FirmwarePackage firmwarePackage, RawConfigurationContract contract)
        {
            Mode = contract.Mode;
            DumpDefinitionName = contract.DumpDefinitionName;
            // Other modes read no file, so RawDump stays null and contract.File is not used.
            if (Mode == RawConfirationMode.External)
            {
                var rawDumpFile = firmwarePackage.Directory.GetFile(contract.File);
                if (!rawDumpFile.Exists)
                {
                    this.LogWarning($"The file: {contract.File} in raw configuration in firmware package: {firmwarePackage.Name} does not exist.");
                    return;
                }
                RawDump = versioningServices.LoadContract<DeviceRawDumpContract>(rawDumpFile);

            }
        }
    }

    [Export]
    public class ResetConfiguration : IResetConfiguration, ILoggable
    {
        [Import(true)]
        private readonly IVersioningServices versioningServices;

        /// <summary>
        /// Only Load fills this dictionary and nothing clears it, so values from repeated loads add
        /// up.
        /// </summary>
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Load(FirmwarePackage firmwarePackage, ResetConfigurationContract contract)
        {
            // Inline values go in first, so an element also listed in the file ends with the
            // file's value. For example, inline A=1 followed by file A=2 leaves A=2 and logs one
            // duplicate warning.
            contract.Values?.ForEach(AddResetConfigurationValue);
            if (contract.File != null)
            {
                var file = firmwarePackage.Directory.GetFile(contract.File);
                if (!file.Exists)
                {
                    this.LogWarning($"The file: {contract.File} in reset configuration in firmware package: {firmwarePackage.Name} does not exist.");

                    // Inline values added above are kept when the file is missing.
                    return;
                }
                var c = versioningServices.LoadContract<ResetConfigurationFileContract>(file);
                c.Values.ForEach(AddResetConfigurationValue);
            }

            void AddResetConfigurationValue(ResetConfigurationValueContract valueContract)
            {
                // Duplicates are reported but not rejected: the later value overwrites the earlier
                // one.
                if (Values.ContainsKey(valueContract.Element))
                {
                    this.LogWarning($"Duplicate element in \"{valueContract.Element}\" in reset configuration for firmware package: \"{firmwarePackage.Name}\".");
                }
                Values[valueContract.Element] = valueContract.Value;
            }
        }

    }

}
