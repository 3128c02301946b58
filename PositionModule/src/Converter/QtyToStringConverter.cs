/*
 * Shows integer quantities as text with zero left blank, and reads text back into an integer,
 * treating blank or invalid text as zero.
 */
using I4Framework;
using System;
using System.Windows.Data;

namespace PositionModule.Converter
{
    /// <summary>
    /// 数量到字符串的转换器
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    internal class QtyToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed int is formatted; a long, a string or null also yields an empty string.
            if (value is int)
            {
                int val1 = (int)value;
                if (val1 == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return val1.ToString();
                }
            }
            return string.Empty;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string, empty and unparsable input all return 0, which matches the blank shown
            // for zero; for example "12" gives 12, while "1a" gives 0.
            string str = value as string;
            if (str != null)
            {
                if (str == string.Empty)
                {
                    return 0;
                }
                int i;
                if (int.TryParse(str, out i))
                {
                    return i;
                }
            }
            return 0;
       }
    }
}
