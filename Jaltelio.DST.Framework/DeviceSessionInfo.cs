/*
 * Describes a recorded device session and builds a display label from its duration and its local
 * start and end times.
 */
namespace Jaltelio.DST.Framework
{
    using System;
    using Jaltelio.DST.Framework.Contracts;

    public class DeviceSessionInfo
    {
        public DeviceSessionInfo(string id, string name, string comment, DateTime startTime, DateTime? endTime, bool isOnline)
        {
            this.Id = id;
            this.Name = name;
            this.Comment = comment;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.IsOnline = isOnline;
        }

        /// <summary>
        /// Sessions built from a contract are always marked offline.
        /// </summary>
        public DeviceSessionInfo(DeviceSessionInfoContract contract)
            : this(contract.Id, contract.Name, contract.Comment, contract.StartTime, contract.EndTime, false)
        {

        }

        public string Id { get; }
        public string Name { get; }
        public string Comment { get; }
        public DateTime StartTime { get; }
        public DateTime? EndTime { get; }
        public bool IsOnline { get; }
        
        /// <summary>
        /// An open session is measured against UtcNow, so StartTime is expected in UTC, as its
        /// ToLocalTime call also implies. Whole hours come from TotalHours, so days fold into
        /// hours. Once a larger unit appears, every smaller unit is shown even when it is zero: 2
        /// hours exactly gives "2h 0min 0s". A span under one second shows no duration at all. For
        /// an open session the text after " - " is empty, and a null Name drops the parentheses.
        /// </summary>
        public string DisplayName
        {
            get
            {
                var duration = "";
                var span = (this.EndTime ?? DateTime.UtcNow) - this.StartTime;

                if (span.TotalHours >= 1)
                {
                    duration += $"{span.TotalHours.FloorToInt()}h ";
                }

                if (!duration.IsEmpty() || span.Minutes > 0)
                {
                    duration += $"{span.Minutes}min ";
                }

                if (!duration.IsEmpty() || span.Seconds > 0)
                {
                    duration += $"{span.Seconds}s   ";
                }

                duration += $"{this.StartTime.ToLocalTime()} - {this.EndTime?.ToLocalTime()}";

                if (this.Name == null)
                {
                    return duration;
                }

                return $"{this.Name} ({duration})";
            }
        }
    }
}
