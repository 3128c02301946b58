using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TechChart.Converter
{
    /// <summary>
    /// Collapses the bound element unless at least one bound value is true; values that are not a
    /// boxed bool count as false.
    /// </summary>
    public class MultipleBooleanToVisibilityCovnert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isAnyTrue = false;

            // An empty values array falls through to the exception rather than returning
            // Collapsed.
            if (values.Length != 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // OR-accumulates instead of returning early; a non-bool value counts as false.
                    isAnyTrue |= values[i] is bool && (bool)values[i];
                }

                if (isAnyTrue)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            throw new Exception("Conversion is not supported !");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
