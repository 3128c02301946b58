/*
 * Maps an integer cell-type code to one of the static background values kept on FlashOrderBoxView,
 * for one-way WPF binding.
 */
using FlashOrderBox.Views;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FlashOrderBox.Converter
{
    internal class BGColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must unbox to int; a null value or a boxed value of another numeric
            // type makes this cast throw.
            int CellType = (int)value;

            switch (CellType)
            {
                case (int)OptionTrader_CellType.Par:
                    return FlashOrderBoxView.OptionTrader_BG_Par;
                case (int)OptionTrader_CellType.Up:
                    return FlashOrderBoxView.OptionTrader_BG_Up;
                case (int)OptionTrader_CellType.Down:
                    return FlashOrderBoxView.OptionTrader_BG_Down;
                case (int)OptionTrader_CellType.UpperLimit:
                    return FlashOrderBoxView.OptionTrader_BG_UpperLimit;
                case (int)OptionTrader_CellType.LowerLimit:
                    return FlashOrderBoxView.OptionTrader_BG_LowerLimit;
                // Codes outside the five listed cell types get the Par background, the same as Par
                // itself.
                default:
                    return FlashOrderBoxView.OptionTrader_BG_Par;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so nothing is ever written back.
            return Binding.DoNothing;
        }
    }
}
