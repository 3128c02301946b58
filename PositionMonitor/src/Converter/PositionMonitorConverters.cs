using PositionMonitor.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PositionMonitor.Converter
{
    /// <summary>
    /// A greek value as the monitor shows it, by the current Ori/Per mode (GreeksToDisplay).
    /// </summary>
    public class GreeksToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal d ? PositionMonitorViewModel.GreeksToDisplay(d) : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An amount as the monitor shows it (DecimalToDisplay).
    /// </summary>
    public class NumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal d ? PositionMonitorViewModel.DecimalToDisplay(d) : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Width of a month column from its TotalQty, TodayFillQty and QtyDelta: a column with none of
    /// them is hidden (width 0), any other shares the room.
    /// </summary>
    public class IsEnableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value != null && value != DependencyProperty.UnsetValue && System.Convert.ToDecimal(value) != 0)
                {
                    return new GridLength(1, GridUnitType.Star);
                }
            }
            return new GridLength(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
