/*
 * Picks a foreground brush from a bound value and the string ConverterParameter, mostly through
 * named resources from I4Framework.Func.GetResource. Parameter "5" reads the value as a signed
 * decimal and colours it by sign. Parameters "1", "3" and "4" map small integer states to their
 * own brush sets, and any other parameter falls through to highlight brushes keyed by state. Only
 * the "5" path accepts values that are not ints, because the integer unboxing comes after it.
 * Conversion back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ExeAgreement.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strParameter = (string)parameter;
            // The value is turned into text and parsed, so any numeric type or numeric string
            // works here. Text that fails to parse leaves 0, which gets the par colour. A null
            // value makes ToString throw.
            if (strParameter == "5")
            {
                decimal decimlValue = 0;
                decimal.TryParse(value.ToString(), out decimlValue);
                // A value equal to long.MinValue gets the par brush rather than the down brush its
                // sign would give, so -5 gets OM_FG_Down while 0 and long.MinValue both get
                // OM_FG_Par.
                if (decimlValue == long.MinValue)
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                else if (decimlValue > 0)
                    return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                else if (decimlValue < 0)
                    return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
            }

            // From here on the value must be a boxed int, otherwise the unboxing throws.
            int intValue = (int)value;

            //委託簿
            if (strParameter == "1")
            {
                if (intValue == 0)
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 1)
                    return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 2)
                    return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 3)
                    return I4Framework.Func.GetResource("OM_FG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 4)
                    return I4Framework.Func.GetResource("OM_FG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
            }
            //首次開倉
            if (strParameter == "3")
            {
                // This set uses buy and sell brushes for states 1 and 2 rather than up and down
                // brushes; states 3 and above share the par brush with state 0.
                if (intValue == 0)
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 1)
                {
                    I4Framework.Func.GetResource("OM_FG_Buy", null);
                    return I4Framework.Func.GetResource("OM_FG_Buy", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intValue == 2)
                    return I4Framework.Func.GetResource("OM_FG_Sell", null) as System.Windows.Media.SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
            }
            if (strParameter == "4")
            {
                // State 2 uses a fixed colour parsed from a hex string and state 4 uses a fixed
                // DarkOrange, so both bypass the theme resources; state 3 and any other state get
                // DataGridFG.
                if (intValue == 0)
                    return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 1)
                    return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 2)
                    return (System.Windows.Media.SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");
                else if (intValue == 4)
                    return Brushes.DarkOrange; //大寫感歎號固定顯示橘色
                else
                    return I4Framework.Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
            }


            // Reached for any other parameter, null included; state 0 and states above 2 share
            // OM_FG_Highlight.
            if (intValue == 1)
                return I4Framework.Func.GetResource("OM_FG_Up_Highlight", null) as System.Windows.Media.SolidColorBrush;
            else if (intValue == 2)
                return I4Framework.Func.GetResource("OM_FG_Down_Highlight", null) as System.Windows.Media.SolidColorBrush;
            else
                return I4Framework.Func.GetResource("OM_FG_Highlight", null) as System.Windows.Media.SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
