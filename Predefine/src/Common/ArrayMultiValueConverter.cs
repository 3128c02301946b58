using System;
using System.Globalization;
using System.Windows.Data;

namespace Puzzle.Predefine.Common
{
    /// <summary>
    /// Hands a MultiBinding's values on as one array: the report views' filter headers pass
    /// { the header's ToggleButton, the column key } to FilterColumnCommand, which reads an Array.
    /// </summary>
    public class ArrayMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
