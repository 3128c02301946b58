/*
 * Right-aligns a bound string to a width of at least eight characters for display. Conversion back
 * is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
namespace CandlestickChart.Converters
{
    public class FixedTextLengthFormatConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string str = (string)value;
            // For example "12.5" becomes "    12.5". Strings of eight or more characters pass
            // through without padding.
            return String.Format(String.Format("{0,8}",str));
        }

        public Object ConvertBack(Object value, Type targetType,Object parameter, CultureInfo culture)
        {
            return "Not Supported";
        }
    }
}
