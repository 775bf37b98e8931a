/*
 * Names a raw data dump, with a display title and the protocol it belongs to.
 */
using Jaltelio.DST.Framework.Domain.Connectivity;

namespace Jaltelio.DST.Framework
{
    public interface IDeviceRawDumpDefinition
    {
        string Title { get; }
        string Name { get; }
        ProtocolType Protocol { get; }
    }
}
