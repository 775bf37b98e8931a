/*
 * View model for a single alert: it holds which alert it shows, an active flag that raises change
 * notifications, and an icon URI chosen from the alert kind.
 */
using System;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Presentation.ViewModels;
using Jaltelio.DST.Resources;

namespace Jaltelio.DST.Framework.UI.ViewModels
{
    [Export]
    public class AlertViewModel : ViewModelBase
    {
        bool isActive;

        public Alert Alert { get; set; }

        public bool IsActive
        {
            get { return isActive; }
            set { SetPropertyBackingField(ref isActive, value); }
        }

        /// <summary>
        /// Firmware upgrade maps to the upgrade image, notification to the hand symbol, and any
        /// other alert to null; Alert is a plain property, so changing it raises no notification
        /// for this value.
        /// </summary>
        public Uri IconUri
        {
            get
            {
                switch (Alert)
                {
                    case Alert.FirmwareUpgradeAvailable:
                        return ResourceUris.UpgradeImage;
                    case Alert.Notification:
                        return ResourceUris.HandSymbol;
                    default:
                        return null;
                }
            }
        }
    }
}
