/*
 * A site that devices are grouped under: Name can be set, DisplayName is read-only, and IsDefault
 * marks the default site.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public interface ISite : IModel
    {
        string Name { get; set; }
        string DisplayName { get; }
        bool IsDefault { get; }
        SiteContract ToContract();
    }
}
