/*
 * Reduces a bound value to the sign of the number its text parses to. ConvertBack hands back the
 * converter parameter only for a boxed true.
 */
using System;
using System.Windows.Data;

namespace FlashOrderBox.Converter
{
	/// <summary>
	/// 값이 0보다 크면 1, 같으면 0, 0보다 작으면 -1
	/// </summary>
	public class NumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double number;
            if (value is null)
                return 0;
            // Parsing goes through ToString and double.TryParse with the current culture, so
            // unparsable text and NaN both yield 0, while "-3.5" yields -1.
            if (double.TryParse(value.ToString(), out number))
            {
                if (number > 0)
                {
                    return 1;
                }
                else if (number < 0)
                {
                    return -1;
                }
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
