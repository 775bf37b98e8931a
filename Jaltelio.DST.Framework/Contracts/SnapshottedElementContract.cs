/*
 * Pairs an element name with one captured value of any type.
 */
namespace Jaltelio.DST.Framework.Contracts {
    public class SnapshottedElementContract {
        public string ElementName { get; set; }
        public object Value { get; set; }
    }
}
