using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuikVol.Converters
{
    /// <summary>
    /// True gives Visible; false (or a value that is not a bool) gives InvisibleType, which
    /// TemplateItemControl sets to Hidden so the delete button keeps its space.
    /// </summary>
    class BooleanToVisibilityConverter : IValueConverter
    {
        public Visibility InvisibleType { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Visibility.Visible : InvisibleType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility v && v == Visibility.Visible;
        }
    }
}
