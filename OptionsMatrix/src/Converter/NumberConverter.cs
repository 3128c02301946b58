/*
 * Reduces any value to its sign for binding: it parses the value's text as a double and returns 1,
 * -1 or 0. Back-conversion works like a radio button, passing the converter parameter on only when
 * the control reports true.
 */
using System;
using System.Windows.Data;

namespace OptionsMatrix.Converter
{
    public class NumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, text that does not parse, and zero all fall through to 0. For example, "-3.5"
            // gives -1.
            if (value!=null && double.TryParse(value.ToString(), out double result))
            {
                if(result>0)
                {
                    return 1;
                }
                else if(result<0)
                {
                    return -1;
                }
            }
            return 0;
        }
    

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value other than true returns Binding.DoNothing, so the source is left unchanged
            // when a control is unchecked.
            if (value.Equals(true))
            {
                return parameter;
            }
            return Binding.DoNothing;
        }
    }
}
