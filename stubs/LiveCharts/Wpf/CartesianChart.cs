// Stand-in for LiveCharts.Wpf (v0): the chart control a view binds its series and axes to. No renderer: a plain
// Control that holds the bound properties.
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts.Wpf
{
    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));

        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart));

        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart));

        public SeriesCollection Series
        {
            get => (SeriesCollection)this.GetValue(SeriesProperty);
            set => this.SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX
        {
            get => (AxesCollection)this.GetValue(AxisXProperty);
            set => this.SetValue(AxisXProperty, value);
        }

        public AxesCollection AxisY
        {
            get => (AxesCollection)this.GetValue(AxisYProperty);
            set => this.SetValue(AxisYProperty, value);
        }
    }
}
