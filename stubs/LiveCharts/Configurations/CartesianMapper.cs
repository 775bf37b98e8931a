// Stand-in for LiveCharts (v0) configurations: maps a value of type T to the X and Y of a chart point.
using System;

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T>
    {
        private Func<T, double> x = value => 0;
        private Func<T, double> y = value => 0;

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            this.x = predicate ?? throw new ArgumentNullException(nameof(predicate));
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            this.y = predicate ?? throw new ArgumentNullException(nameof(predicate));
            return this;
        }

        /// <summary>The chart point of a value.</summary>
        public Tuple<double, double> Map(T value)
        {
            return Tuple.Create(this.x(value), this.y(value));
        }
    }
}
