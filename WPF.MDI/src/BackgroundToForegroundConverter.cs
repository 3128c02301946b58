/*
 * Chooses black or white text for a background colour by its weighted brightness, and converts one
 * way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WPF.MDI
{
    /// <summary>Picks a readable tab foreground (black or white brush) for a background colour.</summary>
    public class BackgroundToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Color color)) return Brushes.White;
            // The result ranges from 0 to 255. Yellow (255,255,0) gives about 225.9, which is
            // above 128, so the text is black; blue (0,0,255) gives about 29.1, so the text is
            // white.
            double luminance = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
            return luminance > 128 ? Brushes.Black : Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
