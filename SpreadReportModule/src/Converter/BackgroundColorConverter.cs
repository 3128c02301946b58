/*
 * Picks a background brush from application resources for a bound integer state. With parameter
 * "1", state 0 gets OM_BG_Par, state 3 gets BuyBG and any other state gets SellBG. Any other
 * parameter always gets OM_BG_Par.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SpreadReportModule.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs a boxed int: null throws NullReferenceException and any other type
            // throws InvalidCastException.
            int state = (int)value;
            //定義列舉 0 : normal, 1 : 漲停, 2 : 跌停, 3 : 倒數THRESHOLD 高
            if ((string)parameter == "1")
            {
            
                if (state == 0)
                {
                    return Func.GetResource("OM_BG_Par", null) as SolidColorBrush;
                }
                else if(state == 3)
                {
                    return Func.GetResource("BuyBG", null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("SellBG", null) as SolidColorBrush;
                }
            }
            else
            {
                return Func.GetResource("OM_BG_Par", null) as SolidColorBrush;
            }
        }
        /// <summary>
        /// Binding.DoNothing leaves the source unchanged, so two-way bindings never write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
