/*
 * Maps a row's integer color code to one of three fixed brushes for a WPF binding, but only when
 * the converter parameter is the string "1". Every other column gets the OM_FG_Par brush, and
 * converting back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SpreadQuote.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        private SolidColorBrush OM_FG_Par = (SolidColorBrush)new BrushConverter().ConvertFromString("#d1d1d1");
        private SolidColorBrush OM_FG_Up = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        private SolidColorBrush OM_FG_Down = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string column = (string)parameter;
            int enumColor = 0;
            // A value whose text is not an integer leaves enumColor at 0, so in column "1" it gets
            // the OM_FG_Up brush, the same as code 0.
            int.TryParse(value.ToString(), out enumColor);

            if (column == "1")
            {
                if (enumColor == 0)
                    return OM_FG_Up;

                if (enumColor == 1)
                    return OM_FG_Down;

                return OM_FG_Par;
            }
            return OM_FG_Par;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
