/*
 * Picks a foreground brush resource for a change string: any text containing a minus sign gets
 * OM_FG_Down and anything else gets OM_FG_Up; changes coming back from the target are ignored.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OptionSkew.Converters
{
    class ChangedColorByPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value makes Contains throw, and a non-string value makes the cast throw.
            if (((string)value).Contains('-'))
            {
                // FindResource searches the main window's resources and throws if the key is not
                // found.
                return Application.Current.MainWindow.FindResource("OM_FG_Down");
            }
            
            return Application.Current.MainWindow.FindResource("OM_FG_Up");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
