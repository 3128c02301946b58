/*
 * Compares a value and the converter parameter by parsing their string forms as ints, so 2 and "2"
 * give true; ConvertBack returns the parsed parameter.
 */
using System;
using System.Windows.Data;

namespace TechChart.Converter
{
    public class ThicknessToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return int.Parse(value.ToString()) == int.Parse(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return int.Parse(parameter.ToString());
        }
    }
}
