/*
 * Converts between a ThemeColor binding value and a boolean that is true when the value equals the
 * ThemeColor passed as the converter parameter.
 */
using QuikVol.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuikVol.Converters
{
    class ThemeColorToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value or parameter that is not a ThemeColor yields false rather than an error.
            if (value is ThemeColor themeColor 
                && parameter is ThemeColor parameterColor)
            {
                return themeColor == parameterColor;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a true value writes the parameter back; false returns Binding.DoNothing, so the
            // source keeps its current color.
            if (value is bool boolValue 
                && boolValue && parameter is ThemeColor parameterColor)
            {
                return parameterColor;
            }
            return Binding.DoNothing;
        }
    }
}
