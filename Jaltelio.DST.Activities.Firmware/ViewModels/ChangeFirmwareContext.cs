using System.Collections.Generic;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    /// <summary>
    /// What the pages of the change-firmware wizard choose and record: the package, the port, the options of each file
    /// and the steps of the installation.
    /// </summary>
    public class ChangeFirmwareContext
    {
        public IFirmwarePackage FirmwarePackage { get; set; }

        public string SerialPort { get; set; }

        /// <summary>
        /// Keyed by file; each inner dictionary holds that file's chosen options, such as
        /// "selected-method" and "force-apply", written by the options page.
        /// </summary>
        public Dictionary<IFirmwareFile, Dictionary<string, object>> FileContexts { get; } = new Dictionary<IFirmwareFile, Dictionary<string, object>>();

        public ICollection<IInstallFirmwareStepFeedback> FeedbackSteps { get; } = new List<IInstallFirmwareStepFeedback>();
    }
}
