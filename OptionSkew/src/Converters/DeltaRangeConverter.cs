/*
 * Passes a DeltaRange between source and target as an int: Convert unboxes the value to int, and
 * ConvertBack unboxes the target's value to DeltaRange.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using OptionSkew.Enums;

namespace OptionSkew.Converters
{
    class DeltaRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo cultureinfo)
        {
            // Unboxing works for a boxed int or an int-based enum; any other boxed type throws
            // InvalidCastException.
            var intValue = (int)value;
            
            return intValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo cultureinfo)
        {
            // The enum cast does not check range, so an out-of-range int becomes an undefined
            // DeltaRange value.
            var intValue = (DeltaRange)value;
            
            return intValue;
        
        }
    }
}
