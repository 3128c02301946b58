/*
 * Maps an integer state code from a binding to a brush or button style looked up from application
 * resources, and the string ConverterParameter picks which mapping is used. Parameter "1" picks a
 * side colour, "2" a price button Style, and "4" alternating row shades; anything else, null
 * included, gives a highlight brush. Conversion back is refused.
 */
using Puzzle.Predefine;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PositionCoveredConvert.Converter
{
    internal class BackgroundColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        {
            //背景色
            //涨停价 0 平盘 1 上涨 2 下跌 3涨停 4 跌停 
            int iValue = (int)value;
            string ConvertType = (string)parameter;

            //方向
            if (ConvertType == "1")
            {
                // Any code other than 1 and 2 falls to the neutral background.
                if (iValue == 1)
                    return I4Framework.Func.GetResource("BuyBG", null) as SolidColorBrush;
                else if (iValue == 2)
                    return I4Framework.Func.GetResource("SellBG", null) as SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_BG_Par", null) as SolidColorBrush;
            }
            //ConvertType=="2" 价格背景颜色
            else if (ConvertType == "2")
            {
                // This branch returns a Style rather than a brush, so the binding target must
                // accept a Style; a code outside 0 to 4 gets the same style as 0.
                if (iValue == 0)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as Style;
                else if (iValue == 1)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Up", null) as Style;
                else if (iValue == 2)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Down", null) as Style;
                else if (iValue == 3)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_UpperLimit", null) as Style;
                else if (iValue == 4)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_LowerLimit", null) as Style;
                else
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as Style;
            }

            else if (ConvertType == "4")
            {
                // Alternates by parity: 4 gives 0 and Background1, and 5 gives 1 and Background2.
                // A negative odd value gives -1 in C#, which also lands on Background2.
                int i = iValue % 2;
                if (i == 0)
                    return I4Framework.Func.GetResource("Detail.Background1", null) as SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("Detail.Background2", null) as SolidColorBrush;
            }
            else
            {
                // Only codes 3 and 4 get their own limit highlight; every other code shares one
                // brush.
                if (iValue == 3)
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit_Highlight", null) as SolidColorBrush;
                else if (iValue == 4)
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit_Highlight", null) as SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_BG_Highlight", null) as SolidColorBrush;

            }
        }
        public object ConvertBack(object value, Type targetType, object parameter,
                    System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source unchanged when the target is edited.
            return Binding.DoNothing;
        }

    }
}
