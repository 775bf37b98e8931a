// Stand-in for LiveCharts (v0): the points of a series, an observable list a chart redraws from.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }
}
