/*
 * Maps an integer state from a binding to a theme resource fetched through
 * I4Framework.Func.GetResource, and the string ConverterParameter picks which set of resources
 * applies. Parameters "1" and "3" give background brushes for states 0 to 4, and "2" gives button
 * Styles for the same states. "4" alternates two row brushes by parity, and any other parameter,
 * null included, falls through to highlight brushes. Only one-way binding is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;


namespace ExeAgreement.Converter
{
    class BackgroundColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int; any other type, or null, makes this unboxing throw
            // before any branch is tried.
            int intValue = (int)value;
            string strParameter = (string)parameter;

            //委託簿
            if (strParameter == "1" || strParameter == "3")
            {
                // States outside 0 to 4 get the same OM_BG_Par brush as state 0.
                if (intValue == 0)
                    return I4Framework.Func.GetResource("OM_BG_Par", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 1)
                    return I4Framework.Func.GetResource("OM_BG_Up", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 2)
                    return I4Framework.Func.GetResource("OM_BG_Down", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 3)
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                else if (intValue == 4)
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_BG_Par", null) as System.Windows.Media.SolidColorBrush;
            }
            //首次開倉
            if (strParameter == "2")
            {
                // This branch returns a Style rather than a brush, so a binding that passes "2"
                // must target a Style property; the as casts yield null if the resource found has
                // another type.
                if (intValue == 0)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as System.Windows.Style;
                else if (intValue == 1)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Up", null) as System.Windows.Style;
                else if (intValue == 2)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Down", null) as System.Windows.Style;
                else if (intValue == 3)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_UpperLimit", null) as System.Windows.Style;
                else if (intValue == 4)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_LowerLimit", null) as System.Windows.Style;
                else
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as System.Windows.Style;
            }
            //履約總庫存
            if (strParameter == "4")
            {
                // C# remainder keeps the sign of the value, so -1 % 2 is -1, and a negative odd
                // value still gets Detail.Background2.
                if (intValue % 2 == 0)
                {
                    return I4Framework.Func.GetResource("Detail.Background1", null) as System.Windows.Media.SolidColorBrush;
                }
                else
                {
                    return I4Framework.Func.GetResource("Detail.Background2", null) as System.Windows.Media.SolidColorBrush;
                }
            }

            // Reached for every parameter not handled above; only states 3 and 4 have their own
            // highlight brushes, and all other states share OM_BG_Highlight.
            if (intValue == 3)
                return I4Framework.Func.GetResource("OM_BG_UpperLimit_Highlight", null) as System.Windows.Media.SolidColorBrush;
            else if (intValue == 4)
                return I4Framework.Func.GetResource("OM_BG_LowerLimit_Highlight", null) as System.Windows.Media.SolidColorBrush;
            else
                return I4Framework.Func.GetResource("OM_BG_Highlight", null) as System.Windows.Media.SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
