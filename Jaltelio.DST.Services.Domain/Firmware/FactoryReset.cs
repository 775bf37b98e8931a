/*
 * Reads the factory-reset section of a firmware package. It copies the usage, turns each contract
 * condition into a device element condition, and loads a raw device dump from a file in the
 * package directory through the versioning services.
 */
using System;
using System.Linq;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Services.Domain.Firmware
{
    [Export]
    public class FactoryReset : IFactoryReset, ILoggable
    {
        [Import(true)]
        private readonly IVersioningServices versioningServices;

        public DeviceRawDumpContract RawDump { get; private set; }

        public FactoryResetUsage Usage { get; private set; }

        public DeviceElementCondition[] Conditions { get; private set; }

        public void Load(FirmwarePackage firmwarePackage, FactoryResetContract contract)
        {
            // A missing file name throws. FirmwarePackage catches the exception, logs an error and
            // leaves its FactoryReset null.
            if (contract.File == null)
            {
                throw new Exception("File is missing in factory reset.");
            }
            Usage = contract.Usage;
            Conditions = (from c in contract.Conditions.OrEmpty()
                          select new DeviceElementCondition(c)).ToArray();
            var rawDumpFile = firmwarePackage.Directory.GetFile(contract.File);
            // Usage and Conditions are already set by this point, so a missing file gives an
            // object with a null RawDump rather than a failure.
            if (!rawDumpFile.Exists)
            {
                this.LogWarning($"The file: {contract.File} in factory reset in firmware package: {firmwarePackage.Name} does not exist.");
                return;
            }
            RawDump = versioningServices.LoadContract<DeviceRawDumpContract>(rawDumpFile);

        }
    }
}
