// Stand-in for LiveCharts (v0): a series as a chart sees it: its values and the index of the Y axis it is scaled on.
namespace LiveCharts
{
    public interface ISeriesView
    {
        IChartValues Values { get; set; }

        int ScalesYAt { get; set; }
    }
}
