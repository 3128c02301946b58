/*
 * Turns a bound SymbolType into its display name through PositionViewModel.SymbolTypeName; a null
 * or non-SymbolType value throws on the unboxing cast, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Puzzle.Predefine.Domains.Services.Quote;
using PositionModule.ViewModels;

namespace PositionModule.Converter
{
    internal class SymbolTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return PositionViewModel.SymbolTypeName((SymbolType)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
