// Stand-in for LiveCharts.Wpf (v0): an axis of a cartesian chart. A plain object here (no renderer), so that a view
// model can build axes without WPF loaded; brushes are kept as object.
using System;

namespace LiveCharts.Wpf
{
    public class Axis
    {
        public string Title { get; set; }

        public object Foreground { get; set; }

        public AxisPosition Position { get; set; }

        public Func<double, string> LabelFormatter { get; set; }
    }
}
