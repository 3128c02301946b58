/*
 * Maps an integer code to a UI resource for one-way WPF bindings, with the binding's string
 * ConverterParameter choosing the scheme. Parameters "1", "4" and "5" yield SolidColorBrush values
 * and "2" yields a Style. Any other parameter, null included, falls through to highlight brushes.
 */
using I4Framework;
using System;
using System.Windows.Data;

namespace StrategyMonitor.Converter
{
    class BackgroundColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed before the parameter is read, so a null or non-int value throws
            // for every parameter.
            int code = (int)value;
            string para = (string)parameter;
            if (para == "1")
            {
                if (code == 0)
                    return Func.GetResource("OM_BG_Par") as System.Windows.Media.SolidColorBrush;
                // Any code other than 0 or 3, such as 1, 2 or -1, gets the sell brush.
                if (code == 3)
                    return Func.GetResource("BuyBG") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("SellBG") as System.Windows.Media.SolidColorBrush;
            }
            else if (para == "2")
            {
                if (code == 0)
                    return Func.GetResource("OrderManager_ButtonStyle_Par")  as System.Windows.Style;
                else if (code == 1)
                    return Func.GetResource("OrderManager_ButtonStyle_Up")  as System.Windows.Style;
                else if (code == 2)
                    return Func.GetResource("OrderManager_ButtonStyle_Down") as System.Windows.Style;
                else if (code == 3)
                    return Func.GetResource("OrderManager_ButtonStyle_UpperLimit")  as System.Windows.Style;
                else if (code == 4)
                    return Func.GetResource("OrderManager_ButtonStyle_LowerLimit") as System.Windows.Style;
                else
                    return Func.GetResource("OrderManager_ButtonStyle_Par") as System.Windows.Style;
            }
            else if(para == "4")
            {
                // Alternates by parity for striped rows. Code 4 gives 0 and Background1, and code
                // 7 gives 1 and Background2. A negative odd code gives -1, which also lands on
                // Background2.
                int m = code % 2;
                if (m == 0)
                    return Func.GetResource("Detail.Background1") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("Detail.Background2") as System.Windows.Media.SolidColorBrush;
            }
            else if (para == "5")
            {
                // Builds a fresh brush from a literal colour string on each call instead of
                // reading a resource.
                if (code == 0)
                    return new System.Windows.Media.BrushConverter().ConvertFromString("#222222") as System.Windows.Media.SolidColorBrush;
                else
                    return new System.Windows.Media.BrushConverter().ConvertFromString("#333333") as System.Windows.Media.SolidColorBrush;
            }

            // Only codes 3 and 4 get their own highlight; every other code, 0 included, shares
            // OM_BG_Highlight.
            if (code == 3)
                return Func.GetResource("OM_BG_UpperLimit_Highlight") as System.Windows.Media.SolidColorBrush;
            else if (code == 4)
                return Func.GetResource("OM_BG_LowerLimit_Highlight") as System.Windows.Media.SolidColorBrush;
            else
                return Func.GetResource("OM_BG_Highlight") as System.Windows.Media.SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning DoNothing leaves the bound source unchanged, so the binding only works
            // toward the target.
            return Binding.DoNothing;
        }
    }
}
