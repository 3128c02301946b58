/*
 * Maps an integer state code and a string tag to a WPF brush, or for one tag to a button style,
 * for one-way XAML bindings. Convert reads the tag first to choose a palette branch, then the code
 * to choose an entry inside it. Most entries are named resources fetched through
 * I4Framework.Func.GetResource and cast with "as", so a resource of a different type comes back as
 * null instead of throwing. The converter keeps no state between calls, and ConvertBack always
 * throws.
 */
using OptionSheets.Views;
using Puzzle.Predefine;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionSheets.Converter
{
    /// <summary>
    /// With no fields, one instance can serve every binding; only the value and the parameter
    /// change from one call to the next.
    /// </summary>
    class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// The parameter picks the palette: "1" or "3" for grid-line and limit brushes, "2" for
        /// button styles rather than brushes, "4" for alternating rows, "Alert" and "Quote" for
        /// their own cells, and any other tag for highlight brushes. The value must be a boxed int,
        /// or the cast throws.
        /// </summary>
        public object Convert(object value, Type targetType,
                                object parameter, CultureInfo culture)
        {
            int intType = (int)value;
            // A null parameter still casts to a null string, matches none of the tags below, and
            // lands in the highlight branch at the end; a parameter that is not a string throws
            // here.
            string strTag = (string)parameter;
            // States 0 to 2 share the grid-line brush; only the upper limit (3) and lower limit
            // (4) change colour.
            if (strTag == "1" || strTag == "3")
            {
                if (intType == 0)
                {
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 1)
                {
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 2)
                {
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 3)
                {
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 4)
                {
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                }

                // Codes outside 0 to 4, negatives included, get plain white rather than a themed
                // brush.
                return Brushes.White;
            }
            else if (strTag == "2")
            {
                if (intType == 0)
                {
                    // This branch returns a Style, so the binding target must be a Style property,
                    // not a Brush.
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as System.Windows.Style;
                }
                else if (intType == 1)
                {
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Up", null) as System.Windows.Style;
                }
                else if (intType == 2)
                {
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Down", null) as System.Windows.Style;
                }
                else if (intType == 3)
                {
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_UpperLimit", null) as System.Windows.Style;
                }
                else if (intType == 4)
                {
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_LowerLimit", null) as System.Windows.Style;
                }
                // An unknown code gets the same Par style as code 0, so this branch answers with a
                // Style even for values it does not list.
                return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as System.Windows.Style;
            }
            else if (strTag == "4")
            {
                // Even values use the first background and odd values the second, giving striped
                // rows.
                if (intType % 2 == 0)
                {
                    // The C# remainder keeps the sign of the dividend, so -3 % 2 is -1, not 1, and
                    // a negative odd value also takes the second background.
                    return I4Framework.Func.GetResource("Detail.Background1", null) as System.Windows.Media.SolidColorBrush;
                }
                {
                    return I4Framework.Func.GetResource("Detail.Background2", null) as System.Windows.Media.SolidColorBrush;
                }
            }
            else if (strTag == "Alert")
            {
                if (intType == 0)
                {
                    return Brushes.Transparent; //注意全透明背景才不會遮到文字內容
                }
                else if (intType == 1)
                {
                    // A new BrushConverter is created and the colour string parsed again on every
                    // call, so each alert cell gets its own brush instance.
                    BrushConverter brushConverter = new BrushConverter();
                    // The leading 0x33 alpha byte makes the fill partly transparent so the text
                    // still shows through.
                    return brushConverter.ConvertFromString("#33F3D213") as SolidColorBrush;
                }
                // Every code other than 0 and 1 gets the same transparent background as 0.
                return Brushes.Transparent; //注意全透明背景才不會遮到文字內容
            }
            else if (strTag == "Quote")
            {
                // In "Quote", codes 10 and up are the out-of-the-money forms of codes 0 and up.
                // 10, 11, 12, 18 and 19 use the out-of-the-money brush, while 13 and 14 keep the
                // limit colours. Any code not listed falls back to white.
                if (intType == -1)
                {
                    return Brushes.Transparent;
                }
                else if (intType == 0)
                {
                    return I4Framework.Func.GetResource("DataGridBG", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 1 || intType == 8)
                {
                    // 8 and 9 are grouped with 1 and 2, and all of them share the plain DataGrid
                    // background used for 0.
                    return I4Framework.Func.GetResource("DataGridBG", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 2 || intType == 9)
                {
                    return I4Framework.Func.GetResource("DataGridBG", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 3)
                {
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 4)
                {
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 5)
                {
                    // 5 and 6 return transparent like -1, so the cell's own background shows
                    // through.
                    return Brushes.Transparent;
                }
                else if (intType == 6)
                {
                    return Brushes.Transparent;
                }
                // 在價難為了與其他報價設定的static區分，先用10之後的代號
                else if (intType == 10)
                {
                    return I4Framework.Func.GetResource("OS_BG_OutPrice", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 11 || intType == 18)
                {
                    // 18 and 19 pair with 11 and 12 the same way that 8 and 9 pair with 1 and 2,
                    // offset by 10.
                    return I4Framework.Func.GetResource("OS_BG_OutPrice", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 12 || intType == 19)
                {
                    return I4Framework.Func.GetResource("OS_BG_OutPrice", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 13)
                {
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 14)
                {
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                }

                // The codes that reach this white fallback are 7, 15 to 17, anything above 19 and
                // anything below -1.
                return Brushes.White;
            }
            else
            {
                // Any tag not handled above ends here, a null tag included; only codes 3 and 4 get
                // a distinct brush.
                if (intType == 3)
                {
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit_Highlight", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (intType == 4)
                {
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit_Highlight", null) as System.Windows.Media.SolidColorBrush;
                }

                // Every other code, 0 included, gets the general highlight brush.
                return I4Framework.Func.GetResource("OM_BG_Highlight", null) as System.Windows.Media.SolidColorBrush;
            }
        }
        /// <summary>
        /// A brush or style cannot be mapped back to its code, so a TwoWay binding through this
        /// converter fails when the target pushes a value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
                        object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
