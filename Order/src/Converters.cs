using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Order.Converter
{
    /// <summary>
    /// Sums one P/L column of a positions group (UserControl4, UserControl4_1 group headers): the value is the
    /// group's items, the parameter the PositionData property to add up.
    /// </summary>
    public class GroupPLConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal sum = 0;
            if (value is IEnumerable items && parameter != null)
            {
                foreach (object item in items)
                {
                    var property = item?.GetType().GetProperty(parameter.ToString());
                    if (property != null && property.GetValue(item) is decimal v && v != long.MinValue)
                    {
                        sum += v;
                    }
                }
            }
            return sum;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Keeps each positions group's expanded state by its tag (the Expanded/Collapsed handlers of UserControl4 and
    /// UserControl4_1 record it), so a refreshed grid opens its groups as the user left them; unknown groups open.
    /// </summary>
    public class IsExpandConverter : IValueConverter
    {
        public static Dictionary<string, bool> dict = new Dictionary<string, bool>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool expanded;
            return value == null || !dict.TryGetValue(value.ToString(), out expanded) || expanded;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
