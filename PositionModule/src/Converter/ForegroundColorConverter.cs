/*
 * Chooses a foreground brush for a grid cell from a bound value, with the ConverterParameter
 * string naming the scheme. Parameter "5" reads a signed decimal, "1", "3" and "4" read fixed
 * integer codes, "6" reads an integer's sign, and anything else gives highlight brushes. Values
 * are read through ToString and parsed, so null or unparsable input becomes 0. Brushes come from
 * Func.GetResource by key, apart from one literal colour, and ConvertBack throws, so bindings must
 * be one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;
namespace PositionModule.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string _type = (string)parameter;

            if (_type == "5")
            {
                // Parsed as decimal so that fractional amounts keep their sign; for example
                // "-12.5" gives OM_FG_Down and "0.01" gives OM_FG_Up.
                decimal tCompare = 0;
                if (value == null)
                    tCompare = 0;
                else
                    decimal.TryParse(value.ToString(), out tCompare);

                // A value equal to long.MinValue is shown with the Par brush instead of Down.
                if (tCompare == long.MinValue)
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);
                else if (tCompare > 0)
                    return (Func.GetResource("OM_FG_Up", null) as SolidColorBrush);
                else if (tCompare < 0)
                    return (Func.GetResource("OM_FG_Down", null) as SolidColorBrush);
                else
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);
            }

            int tCompare2 = 0;
            if (value == null)
                tCompare2 = 0;
            else
                int.TryParse(value.ToString(), out tCompare2);

            // Codes 0 to 4 map to Par, Up, Down, UpperLimit and LowerLimit; anything else,
            // negative codes included, shows as Par.
            if (_type == "1")
            {
                if (tCompare2 == 0)
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);
                else if (tCompare2 == 1)
                    return (Func.GetResource("OM_FG_Up", null) as SolidColorBrush);
                else if (tCompare2 == 2)
                    return (Func.GetResource("OM_FG_Down", null) as SolidColorBrush);
                else if (tCompare2 == 3)
                    return (Func.GetResource("OM_FG_UpperLimit", null) as SolidColorBrush);
                else if (tCompare2 == 4)
                    return (Func.GetResource("OM_FG_LowerLimit", null) as SolidColorBrush);
                else
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);
            }
            else if (_type == "3")
            {
                // In this scheme code 1 means buy and 2 means sell; the limit codes 3 and 4 have
                // no brush of their own and show as Par.
                if (tCompare2 == 0)
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);
                else if (tCompare2 == 1)
                {
                    Func.GetResource("OM_FG_Buy", null);
                    return (Func.GetResource("OM_FG_Buy", null) as SolidColorBrush);
                }
                else if (tCompare2 == 2)
                    return (Func.GetResource("OM_FG_Sell", null) as SolidColorBrush);

                else
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);

            }
            else if (_type == "4")
            {
                // Codes here are shifted against scheme "1": 0 gives Up and 1 gives Down, so null
                // or unparsable input, which becomes 0, also shows with the Up brush. Code 2
                // builds a new brush from the hex string on every call rather than looking up a
                // resource.
                if (tCompare2 == 0)
                    return (Func.GetResource("OM_FG_Up", null) as SolidColorBrush);
                else if (tCompare2 == 1)
                    return (Func.GetResource("OM_FG_Down", null) as SolidColorBrush);
                else if (tCompare2 == 2)
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");//藍色
                else
                    return (Func.GetResource("DataGridFG", null) as SolidColorBrush);
            }
            else if (_type == "6")
            {
                // Only the sign counts here: 3 and 1 both give BuyFG, and -1 gives SellFG.
                if (tCompare2 == 0)
                    return (Func.GetResource("OM_FG_Par", null) as SolidColorBrush);
                else if (tCompare2 > 0)
                    return (Func.GetResource("BuyFG", null) as SolidColorBrush);
                else
                    return (Func.GetResource("SellFG", null) as SolidColorBrush);
            }
            else
            {
                // Fallback for any other parameter, null included; codes 1 and 2 get highlight
                // variants, and every other code gets the plain highlight brush.
                if (tCompare2 == 1)
                    return (Func.GetResource("OM_FG_Up_Highlight", null) as SolidColorBrush);
                else if (tCompare2 == 2)
                    return (Func.GetResource("OM_FG_Down_Highlight", null) as SolidColorBrush);
                else
                    return (Func.GetResource("OM_FG_Highlight", null) as SolidColorBrush);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
