/*
 * A WPF value converter that picks a brush or a Style from application resources, using an integer
 * code as the binding value and a string parameter that names the column. Parameter "1" maps a
 * state code to a background. Parameter "2" maps an UpDown price-movement code to a button Style.
 * Parameter "4" alternates row backgrounds by whether the code is even or odd. Any other parameter
 * maps limit states to highlight brushes. ConvertBack never writes anything back to the source.
 */
using System;
using I4Framework;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace CondOrderList.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed int and the parameter a string, or the casts below throw; a
        /// null value throws when it is unboxed to int. Each `as` cast returns null when the
        /// resource found is not of the requested type.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value 為交易編號
            int code = (int)value;
            // parameter 為目前欄位
            string sPar = (string)parameter;

            // Column "1" uses three cases: 0 gives OM_BG_Par, 3 gives BuyBG, and every other code,
            // including negative ones, gives SellBG.
            if (sPar == "1")
            {
                if (code == 0)
                {
                    return Func.GetResource("OM_BG_Par") as SolidColorBrush;
                }
                // 戳合中
                else if (code == 3)
                {
                    return Func.GetResource("BuyBG") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("SellBG") as SolidColorBrush;
                }
            }
            else if (sPar == "2")
            {
                // Codes not in the UpDown list fall back to the same Par style that STATICS uses.
                if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.STATICS)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Par") as Style;
                }
                else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.UP)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Up") as Style;
                }
                else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.DOWN)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Down") as Style;
                }
                else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.LIMIT)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_UpperLimit") as Style;
                }
                else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.DOWN_LIMIT)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_LowerLimit") as Style;
                }
                else
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Par") as Style;
                }
            }
            else if (sPar == "4")
            {
                //交替颜色，白底白字看不清。。。
                if (code % 2 == 0)
                {
                    // A negative odd code has a remainder of -1, not 0, so it also gets
                    // Background2. For example, 4 gives Background1 while 7 and -3 give
                    // Background2.
                    return Func.GetResource("Detail.Background1") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("Detail.Background2") as SolidColorBrush;
                }
                
            }
            else
            {
                // This is the default for every parameter other than "1", "2" and "4", including a
                // null parameter.
                if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.LIMIT)
                {
                    return Func.GetResource("OM_BG_UpperLimit_Highlight") as SolidColorBrush;
                }
                else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.DOWN_LIMIT)
                {
                    return Func.GetResource("OM_BG_LowerLimit_Highlight") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OM_BG_Highlight") as SolidColorBrush;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source property unchanged.
            return Binding.DoNothing;
        }
    }
}
