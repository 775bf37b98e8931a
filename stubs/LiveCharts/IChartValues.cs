// Stand-in for LiveCharts (v0): the values of one series, whatever their point type.
using System.Collections;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }
}
