/*
 * Converts between a CursorSnappingMode and a bool, for example to mark one option per mode.
 * Convert yields true only when value and parameter are both CursorSnappingMode and are equal, and
 * false otherwise.
 */
using System;
using System.Windows.Data;

namespace TechChart.Converter
{
    class SnappingModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SciChart.Charting.ChartModifiers.CursorSnappingMode)
            {
                var theValue = (SciChart.Charting.ChartModifiers.CursorSnappingMode)value;

                if (parameter is SciChart.Charting.ChartModifiers.CursorSnappingMode)
                {
                    var theParameter = (SciChart.Charting.ChartModifiers.CursorSnappingMode)parameter;

                    return theValue == theParameter;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The incoming bool is not checked, so false returns the parameter mode just as true
            // does. A parameter that is not a mode leaves the source unchanged through
            // Binding.DoNothing.
            if (parameter is SciChart.Charting.ChartModifiers.CursorSnappingMode)
            {
                var theParameter = (SciChart.Charting.ChartModifiers.CursorSnappingMode)parameter;

                return theParameter;
            }

            return Binding.DoNothing;
        }
    }
}
