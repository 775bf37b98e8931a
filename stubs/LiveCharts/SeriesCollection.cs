// Stand-in for LiveCharts (v0): the series a chart shows.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}
