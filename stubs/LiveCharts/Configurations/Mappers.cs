// Stand-in for LiveCharts (v0) configurations: the entry point for point mappers.
namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        /// <summary>A mapper that takes the X and Y of a chart point from a value of type T.</summary>
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}
