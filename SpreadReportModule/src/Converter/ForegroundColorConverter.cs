/*
 * Maps a bound integer state to a foreground brush, mostly drawn from application resources. The
 * string parameter picks the mapping table, so the same state number can mean different things in
 * each view. Values "1", "3", "4" and "5" each have their own branch, and every other parameter
 * uses the highlight mapping. The table for parameter "1" also handles states 4 and above, beyond
 * the codes listed in the comment.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SpreadReportModule.Converter
{
    public class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string parameter throws here. A null parameter gives null, which matches no
            // branch and falls into the highlight mapping.
            string para = (string)parameter;

            // This check must come before the unboxing below, because a null value would otherwise
            // throw.
            if (value == null)
            {
                return null;
            }

            int state = (int)value;
            //0 : normal, 1 : 漲停, 2 : 跌停, 3 : 倒數THRESHOLD 高
            if (para == "1") //下單面板 買價
            {
                // States 3 and 4 map to the limit brushes. Any unlisted value, such as 5, falls
                // back to the par brush.
                if (state == 0)
                {
                    return Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }
                else if (state == 1)
                {
                    return Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                }
                else if (state == 2)
                {
                    return Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                }
                else if (state == 3)
                {
                    return Func.GetResource("OM_FG_UpperLimit", null) as SolidColorBrush;
                }
                else if (state == 4)
                {
                    return Func.GetResource("OM_FG_LowerLimit", null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }
            }
            else if (para == "3")// 慢檢
            {
                if (state == 0)
                {
                    return Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }
                else if (state == 1)
                {
                    var q = Func.GetResource("OM_FG_Buy", null);
                    return Func.GetResource("OM_FG_Buy", null) as SolidColorBrush;
                }
                else if (state == 2)
                {
                    return Func.GetResource("OM_FG_Sell", null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }
            }
            else if (para == "4")// 委託明細
            {
                // This uses a separate code set from the other branches: 2, 7, 10 and 12 all show
                // the up brush.
                if ((state==2) || (state == 7) || (state==10) || (state==12))
                {
                    return Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                }
                else if (state == 0)
                {
                    return Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                }
                else if (state == 3)
                {
                    // The colour is parsed from a literal on every call instead of being looked
                    // up, so theme resources do not change it.
                    return (SolidColorBrush)(new BrushConverter().ConvertFromString("#ff1E90FF"));
                }
                else if (state == 13 || state == 31)
                {
                    // This is a fixed built-in brush, not a themed resource.
                    return Brushes.DarkOrange;
                }
                else
                    return Func.GetResource("DataGridFG", null) as SolidColorBrush;
            }
            else if (para == "5") // 成交明細
            {
                // Only states 3 and 8 have their own brushes. For example, states 0 and 9 both get
                // OM_FG_Down.
                if (state == 3)
                    return Func.GetResource("DataGridFG", null) as SolidColorBrush;
                else if (state == 8)
                    return Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
            }
            else // greek
            {
                // With no resource key of its own, any state other than 1 or 2 gets the neutral
                // highlight brush.
                if (state == 1)
                {
                    return Func.GetResource("OM_FG_Up_Highlight", null) as SolidColorBrush;
                }
                else if (state == 2)
                {
                    return Func.GetResource("OM_FG_Down_Highlight", null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OM_FG_Highlight", null) as SolidColorBrush;
                }
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
