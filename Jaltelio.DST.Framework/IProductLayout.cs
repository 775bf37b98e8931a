/*
 * Layout tree for a product's user interface. A layout holds one root container, and each
 * container nests child containers. A container carries orientation, flow and reversal, string
 * sizes, margins and padding, optional spacing, enabled alerts and an activity usage. It can also
 * look up an activity usage by activity id.
 */
using Jaltelio.DST.Framework.Activities;

namespace Jaltelio.DST.Framework
{
    public interface IProductLayout : IModel
    {
        string Name { get; }
        IProduct Product { get; }
        IProductLayoutContainer RootContainer { get; }
    }

    public interface IProductLayoutContainer
    {
        IProductLayout Layout { get; }
        IProduct Product { get; }
        string Caption { get; }
        bool IsPanel { get; }
        ProductLayoutOrientation Orientation { get; }
        ProductLayoutFlow Flow { get; }
        bool IsFlowReversed { get; }
        ActivityUsage ActivityUsage { get; }
        /// <summary>
        /// Size, Margin and Padding are plain strings, so their format is set by whatever parses
        /// them.
        /// </summary>
        string Size { get; }
        IProductLayoutContainer[] Containers { get; }
        Alert[] EnabledAlerts { get; }
        string Margin { get; }
        string Padding { get; }
        /// <summary>
        /// This is nullable, so spacing can be left unspecified.
        /// </summary>
        double? Spacing { get; }

        ActivityUsage FindActivityUsage(string activityId);
    }

    public enum ProductLayoutOrientation
    {
        Horizontal,
        Vertical,
    }

    public enum ProductLayoutFlow
    {
        Distributed,
        Stacked,
        Wrapped,
    }
}
