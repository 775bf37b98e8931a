/*
 * One kind of event log entry, identified by Id, that converts its content to and from a JObject
 * contract, so each type owns its JSON shape.
 */
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Framework
{
    public interface IEventLogItemType
    {
        string Id { get; }
        string Caption { get; }
        string Description { get; }

        JObject ContentToContract(object content);
        EventLogItem.IContent ContentFromContract(JObject contract);
    }
}
