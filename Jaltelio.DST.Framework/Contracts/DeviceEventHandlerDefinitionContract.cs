/*
 * Ties an event name to a sequence name, both held as plain strings.
 */
namespace Jaltelio.DST.Framework.Contracts {
    public class DeviceEventHandlerDefinitionContract {
        public string Event { get; set; }
        public string Sequence { get; set; }
    }
}
