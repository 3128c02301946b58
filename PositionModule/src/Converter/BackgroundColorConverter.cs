/*
 * Picks a brush or style for a WPF binding from a numeric price-comparison code or from a buy/sell
 * side. The binding's ConverterParameter string selects which resource family applies. Every
 * result is looked up by key through Func.GetResource, and the `as` casts yield null when a
 * resource is missing or of another type. ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
namespace PositionModule.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The parameter must be a string or null; any other type throws InvalidCastException
            // here, and a null parameter falls through to the highlight branch at the end.
            string _type = (string)parameter;
            if (_type == "5")
            {
                // Here value must be a boxed BSType, so null or any other type throws on the
                // unboxing cast; every side other than Buy gets the lower-limit brush.
                if ((BSType)value == BSType.Buy)
                    return (Func.GetResource("BG_UpperLimit", null) as SolidColorBrush);
                else
                    return (Func.GetResource("BG_LowerLimit", null) as SolidColorBrush);
            }
            // Null or unparsable input leaves the code at 0, because int.TryParse writes 0 on
            // failure, so it shows as Par; for example "abc" gives BG_Par, while "2" with
            // parameter "1" gives BG_Down.
            int tCompare = 0;
            if (value == null)
                tCompare = 0;
            else
                int.TryParse(value.ToString(), out tCompare);

            if (_type == "1" || _type == "3")
            {

                if (tCompare == 0)
                    return (Func.GetResource("BG_Par", null) as SolidColorBrush);
                else if (tCompare == 1)
                    return (Func.GetResource("BG_Up", null) as SolidColorBrush);
                else if (tCompare == 2)
                    return (Func.GetResource("BG_Down", null) as SolidColorBrush);
                else if (tCompare == 3)
                    return (Func.GetResource("BG_UpperLimit", null) as SolidColorBrush);
                else if (tCompare == 4)
                    return (Func.GetResource("BG_LowerLimit", null) as SolidColorBrush);
                else
                    return (Func.GetResource("BG_Par", null) as SolidColorBrush);
            }
            else if (_type == "4")
            {
                // This branch returns Style objects rather than brushes, so the bound property
                // must accept a Style.
                if (tCompare == 0)
                    return (Func.GetResource("QuoteListBuySellLabelStyle_Par", null) as Style);
                else if (tCompare == 1)
                    return (Func.GetResource("QuoteListBuySellLabelStyle_Up", null) as Style);
                else if (tCompare == 2)
                    return (Func.GetResource("QuoteListBuySellLabelStyle_Down", null) as Style);
                else if (tCompare == 3)
                    return (Func.GetResource("QuoteListBuySellLabelStyle_UpperLimit", null) as Style);
                else if (tCompare == 4)
                    return (Func.GetResource("QuoteListBuySellLabelStyle_LowerLimit", null) as Style);
                else
                    return (Func.GetResource("QuoteListBuySellLabelStyle_Par", null) as Style);
            }
            else
            {
                // Any parameter other than "1", "3", "4" and "5" lands here; only codes 3 and 4
                // get their own highlight brush.
                if (tCompare == 3)
                    return (Func.GetResource("BG_UpperLimit_Highlight", null) as SolidColorBrush);
                else if (tCompare == 4)
                    return (Func.GetResource("BG_LowerLimit_Highlight", null) as SolidColorBrush);
                else
                    return (Func.GetResource("BG_Highlight", null) as SolidColorBrush);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

   }
