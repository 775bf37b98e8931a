/*
 * Event log access. Item types are looked up by id. Items are created with a type id, a caption
 * string id, a timestamp, a comment, content, and device, session and site ids. The same
 * EventLogQuery either finds items or exports them to a file in a chosen format.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jaltelio.DST.Framework
{
    public interface IEventLogServices
    {
        IEventLogItemType[] GetItemTypes();
        IEventLogItemType GetItemType(string id);

        /// <summary>
        /// The caption is given as a string id while the comment is free text; content is an
        /// EventLogItem.IContent that the matching item type converts with ContentToContract.
        /// </summary>
        Task CreateItemAsync(string typeId, string captionStringId, DateTime timestamp, string comment, EventLogItem.IContent content, string deviceId, string sessionId, string siteId);
        IEnumerable<EventLogItem> FindItems(EventLogQuery query);
        Task ExportItemsAsync(string filePath, EventLogExportFormat format, EventLogQuery query);
    }
}
