/*
 * Chooses a foreground brush for a bound value, with the binding's string ConverterParameter
 * selecting the scheme. Parameters "6" and "5" treat the value as text, either a colour string or
 * a signed number, and they run before the null check. The other parameters unbox an integer code
 * and map it to up/down, limit, buy/sell or status brushes. Unknown parameters fall through to
 * highlight brushes.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;
using StrategyMonitor.ViewModels;

namespace StrategyMonitor.Converter
{
    public class ForegroundColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string para = (string)parameter;
            if (para == "6") {
                // A null value throws at ToString here, and a string that BrushConverter cannot
                // parse makes ConvertFromString throw.
                string colorText = value.ToString();
                return new System.Windows.Media.BrushConverter().ConvertFromString(colorText) as SolidColorBrush;
            }

            if(para == "5") {
                decimal change;
                // A failed parse leaves change at 0, so text like "abc" gets the par brush, while
                // "-1.5" gives the down brush.
                decimal.TryParse(value.ToString(), out change);
                // A value equal to long.MinValue is shown as par rather than down.
                if (change == long.MinValue)
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (change > 0)
                    return Func.GetResource("OM_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (change < 0)
                    return Func.GetResource("OM_FG_Down") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
            }

            // This is only reached for parameters other than "5" and "6", and a null value returns
            // null here instead of failing the unbox below.
            if (value == null)
                return null;

            // The value must be a boxed int; any other type, such as a long or a string, throws
            // here.
            int code = (int)value;

            if (para == "1")
            {
                if (code == 0)
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (code == 1)
                    return Func.GetResource("OM_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (code == 2)
                    return Func.GetResource("OM_FG_Down") as System.Windows.Media.SolidColorBrush;
                else if (code == 3)
                    return Func.GetResource("OM_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (code == 4)
                    return Func.GetResource("OM_FG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else if (para == "3")
            {
                if (code == 0)
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
                if (code == 1)
                {
                    Func.GetResource("OM_FG_Buy");
                    return Func.GetResource("OM_FG_Buy") as System.Windows.Media.SolidColorBrush;
                }
                if (code == 2)
                    return Func.GetResource("OM_FG_Sell") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else if (para == "4")
            {
                // Code 3 has no branch of its own and, like any unknown code, gets DataGridFG.
                if (code == 0)
                    return Func.GetResource("OM_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (code == 1)
                    return Func.GetResource("OM_FG_Down") as System.Windows.Media.SolidColorBrush;
                else if (code == 2)
                    return (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#ff1E90FF");
                else if (code == 4)
                    return Brushes.DarkOrange;
                else
                    return Func.GetResource("DataGridFG") as System.Windows.Media.SolidColorBrush;
            }

            // Unlike the background fallback, codes 3 and 4 get no limit highlight here; only
            // codes 1 and 2 differ from OM_FG_Highlight.
            if (code == 1)
                return Func.GetResource("OM_FG_Up_Highlight") as System.Windows.Media.SolidColorBrush;
            else if (code == 2)
                return Func.GetResource("OM_FG_Down_Highlight") as System.Windows.Media.SolidColorBrush;
            else
                return Func.GetResource("OM_FG_Highlight") as System.Windows.Media.SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Nothing is ever written back to the bound source.
            return Binding.DoNothing;
        }
    }
}
