/*
 * Maps a column source type to a WPF Visibility so that only the element whose converter parameter
 * matches the bound value is shown. Any mismatch or non-enum input collapses the element, and
 * conversion runs one way only.
 */
using OptionsMatrix.DataStruct;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OptionsMatrix.Converter
{
    [ValueConversion(typeof(ColumnValueSourceTypeEnum), typeof(Visibility))]
    class ColumnValueSourceTypeToVisiblilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ColumnValueSourceTypeEnum sourceValue)
            {
                // The parameter must be an actual enum value; a parameter that arrives as plain
                // text fails this type check and the element stays collapsed.
                if (parameter is ColumnValueSourceTypeEnum targetValue)
                {
                    return targetValue == sourceValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Supports one-way bindings only.
            throw new NotImplementedException();
        }
    }
}
