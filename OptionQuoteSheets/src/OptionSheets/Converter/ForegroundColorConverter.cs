/*
 * Maps a bound value to a text brush, with the scheme chosen by the string converter parameter.
 * Scheme "5" colours a number by its sign. Every other scheme reads the value as an int code and
 * picks a theme resource or a fixed system brush: "1" for price states, "3" for buy and sell, "4"
 * for up, down and a fixed colour, "Alert", "Quote", and a highlight set for anything else.
 * Resources are read with a SolidColorBrush cast, so a resource of another type yields null. Only
 * one-way conversion is supported.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionSheets.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The parameter must be a string or null; null matches no scheme and falls through to
            // the highlight set at the end.
            var _type = (string)parameter;
            if (_type == "5")
            {
                decimal _data = 0;
                // The value's text is parsed, e.g. "-0.5" gives the down colour. Text that does
                // not parse leaves _data at 0, giving the par colour.
                decimal.TryParse(value.ToString(), out _data);

                if (_data > 0)
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (_data < 0)
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }

            // Every scheme below unboxes an int, so any other value type throws
            // InvalidCastException here.
            var colorGroup = (int)value;
            if (_type == "1")
            {
                // Codes 0–4 mean par, up, down, upper limit and lower limit; any other code falls
                // back to par.
                if (colorGroup == 0)
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                else if (colorGroup == 1)
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (colorGroup == 2)
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else if (colorGroup == 3)
                    return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                else if (colorGroup == 4)
                    return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            if (_type == "3")
            {
                if (colorGroup == 0)
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                else if (colorGroup == 1)
                {
                    Func.GetResource("OM_FG_Buy");
                    return Func.GetResource("OM_FG_Buy") as SolidColorBrush;
                }
                else if (colorGroup == 2)
                    return Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            if (_type == "4")
            {
                // Here code 0 is up and 1 is down; codes outside 0–2 use the grid's default text
                // colour instead of par.
                if (colorGroup == 0)
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (colorGroup == 1)
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else if (colorGroup == 2)
                {
                    // A new brush is built from the hex string on each call rather than read from
                    // theme resources.
                    var fromString = new BrushConverter().ConvertFromString("#ff1E90FF");
                    return fromString as SolidColorBrush;
                }
                else
                    return Func.GetResource("DataGridFG") as SolidColorBrush;
            }

            if (_type == "Alert")
            {
                // Uses fixed system brushes: 1 red, 2 lime green, and 0 or any other code
                // transparent.
                if (colorGroup == 0) return Brushes.Transparent;
                else if (colorGroup == 1) return Brushes.Red;
                else if (colorGroup == 2) return Brushes.LimeGreen;
                else return Brushes.Transparent;
            }

            if (_type == "Quote")
            {
                // Codes 10–14 and 18–19 take the same colours as 0–4 and 8–9; codes 5 and 6 use
                // fixed brushes; 7, 15–17 and any other code give par.
                if (colorGroup ==0 || colorGroup==10) return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                else if (colorGroup == 1 || colorGroup == 11) return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (colorGroup == 2 || colorGroup == 12) return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else if (colorGroup == 3 || colorGroup == 13) return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                else if (colorGroup == 4 || colorGroup == 14) return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                else if (colorGroup == 5) return Brushes.Orange;
                else if (colorGroup == 6) return Brushes.White;
                else if (colorGroup == 8 || colorGroup == 18) return Func.GetResource("BuyFG") as SolidColorBrush;
                else if (colorGroup == 9 || colorGroup == 19) return Func.GetResource("SellFG") as SolidColorBrush;
                else return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }

            // Reached for any other parameter, such as "2" or null: 1 and 2 pick highlight up and
            // down, and everything else the plain highlight.
            if (colorGroup == 1)
                return Func.GetResource("OM_FG_Up_Highlight") as SolidColorBrush;
            else if (colorGroup == 2)
                return Func.GetResource("OM_FG_Down_Highlight") as SolidColorBrush;
            else
                return Func.GetResource("OM_FG_Highlight") as SolidColorBrush;
        }

        /// <summary>
        /// Always throws, so the converter only suits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
