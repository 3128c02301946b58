using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TechChart.Converter
{
    /// <summary>
    /// Collapses the bound element unless at least one bound value is true; every value must be a
    /// boxed bool or the cast throws.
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
                    // OR-accumulates instead of returning early, so every value is still cast and
                    // a non-bool anywhere throws.
                    isAnyTrue |= (bool)values[i];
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
