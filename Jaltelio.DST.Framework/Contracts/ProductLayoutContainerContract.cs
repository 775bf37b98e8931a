/*
 * Declares condition trees and layout container trees as JSON shapes. Both nest through arrays of
 * their own type, Conditions and Containers, so a single root can describe any depth.
 */
namespace Jaltelio.DST.Framework.Contracts {
    public class DeviceElementConditionContract {
        public string Target { get; set; }
        /// <summary>
        /// ConditionType and Operator are nullable Domain enums and stay null when omitted; Left
        /// and Right are property trees.
        /// </summary>
        public Framework.Domain.DeviceElementConditionType? ConditionType { get; set; }
        public object Value { get; set; }
        public string Element { get; set; }
        public DeviceElementPropertyContract Left { get; set; }
        public DeviceElementPropertyContract Right { get; set; }
        public Framework.Domain.DeviceElementConditionOperator? Operator { get; set; }
        public DeviceElementConditionContract[] Conditions { get; set; }
    }

    public class ProductLayoutContainerContract {
        public string Caption { get; set; }
        public bool IsPanel { get; set; }
        public ProductLayoutOrientation Orientation { get; set; }
        public ProductLayoutFlow Flow { get; set; }
        public bool IsFlowReversed { get; set; }
        public ActivityUsageContract Activity { get; set; }
        public string Size { get; set; }
        public ProductLayoutContainerContract[] Containers { get; set; }
        public string Margin { get; set; }
        public string Padding { get; set; }
        /// <summary>
        /// Nullable, so an absent spacing is kept apart from 0.
        /// </summary>
        public double? Spacing { get; set; }
        /// <summary>
        /// Alert members, read and written as their names.
        /// </summary>
        public Alert[] Alerts { get; set; }
    }
}
