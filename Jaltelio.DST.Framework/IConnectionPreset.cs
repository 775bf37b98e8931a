/*
 * Read-only view of a connection preset: id, title, significance, bus, protocol and untyped
 * Content, and it is also loggable through ILoggable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Framework {
    public interface IConnectionPreset : ILoggable {
        string Id { get; }
        string Title { get; }
        int Significance { get; }
        object Content { get; }
        Domain.Connectivity.BusType Bus { get; }
        Domain.Connectivity.ProtocolType Protocol { get; }
    }
}
