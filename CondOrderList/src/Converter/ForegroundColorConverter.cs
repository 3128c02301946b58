/*
 * Maps a bound value and a string column parameter to a foreground brush taken from application
 * resources. Column "5" reads the value as text, parses it as a decimal and colours it by its
 * sign. For the other columns, a null value gives null, and otherwise the value is treated as an
 * int code. Column "1" maps UpDown movement codes, "3" maps codes 0/1/2 to neutral, buy and sell
 * colours, "4" maps status codes, and any other parameter maps UpDown codes to highlight brushes.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using I4Framework;

namespace CondOrderList.Converter
{
    public class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string or null; any other type throws here.
            string fieldType = (string)parameter;
            if (fieldType == "5")
            {
                decimal dec_value = 0;
                // If parsing fails, dec_value stays 0 and the Par brush is used. For example,
                // "1.5" gives Up, "-0.2" gives Down and "abc" gives Par. A null value throws at
                // ToString, because this branch runs before the null check.
                decimal.TryParse(value.ToString(), out dec_value);

                // This compares against long.MinValue converted to decimal, so a value exactly
                // equal to that number gets Par instead of Down.
                if (dec_value == long.MinValue)
                {
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (dec_value > 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (dec_value < 0)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
            }
            else if (value == null)
            {
                // This check comes after the "5" branch, so it covers only the other columns.
                return null;
            }
            else
            {
                // From here on, the value must be a boxed int.
                int code = (int)value;
                if (fieldType == "1")
                {
                    if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.STATICS)
                    {
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    }
                    else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.UP)
                    {
                        return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.DOWN)
                    {
                        return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.LIMIT)
                    {
                        return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                    }
                    else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.DOWN_LIMIT)
                    {
                        return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                    }
                    else
                    {
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    }
                }
                else if (fieldType == "3")
                {
                    // Codes 0 and any code outside 1–2 give the neutral brush. Code 1 gives the
                    // buy brush and code 2 gives the sell brush.
                    if (code == 0)
                    {
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    }
                    else if (code == 1)
                    {
                        Func.GetResource("OM_FG_Buy");
                        return Func.GetResource("OM_FG_Buy") as SolidColorBrush;
                    }
                    else if (code == 2)
                    {
                        return Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                    }
                    else
                    {
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    }
                }
                else if (fieldType == "4")
                {
                    // In column "4", codes 0 and 1 and any unlisted code use DataGridFG, and only
                    // 2 and 3 stand out.
                    if (code == 0)
                    {
                        return Func.GetResource("DataGridFG") as SolidColorBrush;
                    }
                    else if (code == 1)
                    {
                        return Func.GetResource("DataGridFG") as SolidColorBrush;
                    }
                    else if (code == 2)
                    {
                        return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else if (code == 3)
                    {
                        // Code 3 does not use a resource. It builds a brush from a literal colour
                        // string, so a new brush is created on every call.
                        return (SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");
                    }
                    else
                    {
                        return Func.GetResource("DataGridFG") as SolidColorBrush;
                    }
                }
                else
                {
                    // The default column highlights only UP and DOWN. Every other code, including
                    // the limit codes, gets the plain highlight brush.
                    if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.UP)
                    {
                        return Func.GetResource("OM_FG_Up_Highlight") as SolidColorBrush;
                    }
                    else if (code == (int)Puzzle.Predefine.Enum.Tool.UpDown.DOWN)
                    {
                        return Func.GetResource("OM_FG_Down_Highlight") as SolidColorBrush;
                    }
                    else
                    {
                        return Func.GetResource("OM_FG_Highlight") as SolidColorBrush;
                    }
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source property unchanged.
            return Binding.DoNothing;
        }
    }
}
