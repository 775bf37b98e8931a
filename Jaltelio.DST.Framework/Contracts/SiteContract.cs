/*
 * A named site with a flag that marks it as the default, plus the inherited Id.
 */
using Jaltelio.DST.Versioning;

namespace Jaltelio.DST.Framework.Contracts {
    [Contract(1, 0)]
    public class SiteContract : ModelContract {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}
