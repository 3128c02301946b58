/*
 * Reduces a bound value to -1, 0 or 1. With no ConverterParameter, the value's text is parsed as a
 * double and its sign is returned. With any parameter, the text is searched for ▲ or ▼ instead. A
 * null value, unparseable text or no arrow gives 0.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace OptionChains.Converter
{
    public class NumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
            {
                if (value != null && double.TryParse(value.ToString(), out double result))
                {
                    if (result > 0) return 1;
                    else if (result < 0) return -1;
                }

            }
            else
            {
                if (value != null)
                {
                    // ▲ is checked first, so text that contains both arrows gives 1.
                    if (value.ToString().Contains("▲"))
                        return 1;
                    else if (value.ToString().Contains("▼"))
                        return -1;
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns the parameter only when the value equals boolean true. Otherwise
            // the source is left untouched.
            if (value.Equals(true))
                return parameter;
            else
                return Binding.DoNothing;
        }
    }
}
