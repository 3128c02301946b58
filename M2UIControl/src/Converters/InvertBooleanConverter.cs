/*
 * Negates a bool in both binding directions. Any value that is not a bool, including null, becomes
 * false.
 */
using M2UIControl.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace M2UIControl.Converters
{
    internal class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            else
            {
                // Falls back to false rather than passing the non-bool value on.
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            else
            {
                // Uses the same fallback in the reverse direction.
                return false;
            }
        }
    }
}
