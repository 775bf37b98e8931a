using System;
using System.Globalization;
using System.Windows.Data;

namespace Jaltelio.DST.Presentation.Resources
{
    /// <summary>
    /// Gives a form property's number (its value, range or increment, of whatever numeric type) to a range control as a double;
    /// the form property turns the double it gets back into its own type.
    /// </summary>
    public class FormNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // InvariantCulture keeps the result independent of the UI culture; null becomes 0.
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The double is handed back unchanged; the form property converts it to its own type.
            return value;
        }
    }
}
