/*
 * Turns a bool binding value into SciChart's AutoRange.Always when true or AutoRange.Never when
 * false; changes coming back from the target are ignored.
 */
using SciChart.Charting.Visuals.Axes;
using System;
using System.Globalization;
using System.Windows.Data;

namespace OptionSkew.Converters
{
    class AutoRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is null or not a bool.
            return (bool)value ? AutoRange.Always : AutoRange.Never;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
