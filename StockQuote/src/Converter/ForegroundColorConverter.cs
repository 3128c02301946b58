/*
 * Maps an integer price-comparison code to a foreground brush for WPF bindings, looking each brush
 * up by resource key; conversion back is not supported.
 */
namespace StockQuote.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using I4Framework;

    internal class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; unboxing anything else, including null, throws.
            int nCompareType = (int)value;

            switch(nCompareType)
            {
                case 0:
                    // The as cast yields null when the resource is not a SolidColorBrush.
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                case 1:
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                case 2:
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                case 3:
                    return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                case 4:
                    return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                // Codes outside 0 to 4 fall back to the same brush as code 0.
                default:
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
