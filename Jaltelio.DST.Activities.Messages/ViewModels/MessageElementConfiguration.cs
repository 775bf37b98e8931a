using System;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Activities.Messages.ViewModels
{
    /// <summary>
    /// Settings for one device element shown by the messages activity, named by ElementName.
    /// UpdateInterval may be null.
    /// </summary>
    public class MessageElementConfiguration
    {
        public string ElementName { get; set; }

        public TimeSpan? UpdateInterval { get; set; }

        /// <summary>
        /// Optional message type which can be used by UI implementations to change the formatting of the message.
        /// </summary>
        public MessageType? MessageType { get; set; }

        /// <summary>
        /// Element availability conditions.
        /// <para/>
        /// If the conditions are not met, the element will not be shown.
        /// </summary>
        public DeviceElementConditionContract[] Conditions { get; set; }
    }
}
