// Stand-in for LiveCharts.Wpf (v0): the X or Y axes of a chart; a series picks its Y axis by index (ScalesYAt).
using System.Collections.ObjectModel;

namespace LiveCharts.Wpf
{
    public class AxesCollection : ObservableCollection<Axis>
    {
    }
}
