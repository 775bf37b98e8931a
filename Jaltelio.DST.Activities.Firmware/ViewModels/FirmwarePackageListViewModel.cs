using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;

namespace Jaltelio.DST.Activities.Firmware.ViewModels
{
    /// <summary>
    /// A firmware package in the list of the select-package page: whether it can be installed on the device and whether
    /// its notification conditions hold.
    /// </summary>
    [Export]
    public class FirmwarePackageListViewModel : ViewModelBase<IFirmwarePackage>
    {
        public bool IsAvailable { get; private set; }

        public bool ShouldNotify { get; private set; }

        /// <summary>
        /// Both flags are set in one call; until it is made, both stay false.
        /// </summary>
        public void SetVariables(bool isAvailable, bool shouldNotify)
        {
            this.IsAvailable = isAvailable;
            this.ShouldNotify = shouldNotify;
        }
    }
}
