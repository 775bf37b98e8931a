// Stand-in for LiveCharts.Wpf (v0): a line series: its values, the mapper that turns them into points and its look.
// A plain object here (no renderer), so that a view model can build series without WPF loaded; brushes and the point
// geometry are kept as object.
namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public LineSeries()
        {
        }

        /// <param name="configuration">The mapper of the values, e.g. Mappers.Xy&lt;T&gt;().X(...).Y(...).</param>
        public LineSeries(object configuration)
        {
            this.Configuration = configuration;
        }

        public object Configuration { get; set; }

        public IChartValues Values { get; set; }

        public int ScalesYAt { get; set; }

        public object Foreground { get; set; }

        public object Fill { get; set; }

        public object Stroke { get; set; }

        public double LineSmoothness { get; set; }

        public object PointGeometry { get; set; }
    }
}
