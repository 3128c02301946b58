/*
 * Turns an integer-like bound value into a foreground Brush, and the ConverterParameter string
 * chooses the table. It works like BackgroundColorConverter: the value is parsed as an int,
 * unparseable text counts as 0, and ConvertBack does nothing. Apart from the black used for the
 * Status key, all brushes are static OM_FG members of OptionChainsView.
 */
using OptionChains.Views;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionChains.Converter
{
    internal class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sKey = (string)parameter;
            string sVal = value.ToString();
            int iVal = 0;

            _ = int.TryParse(sVal, out iVal);

            // For key "1", the values 0 to 4 each map to their own brush, and any other value gets
            // Par.
            if (sKey == "1")
            {
                if (iVal == 0)
                {
                    return OptionChainsView.OM_FG_Par;
                }
                else if (iVal == 1)
                {
                    return OptionChainsView.OM_FG_Up;
                }
                else if (iVal == 2)
                {
                    return OptionChainsView.OM_FG_Down;
                }
                else if (iVal == 3)
                {
                    return OptionChainsView.OM_FG_UpperLimit;
                }
                else if (iVal == 4)
                {
                    return OptionChainsView.OM_FG_LowerLimit;
                }
                else
                {
                    return OptionChainsView.OM_FG_Par;
                }
            }
            else if (sKey == "3")
            {
                // Key "3" uses Buy and Sell brushes instead of Up and Down. Only 1 and 2 are
                // special, and everything else gets Par.
                if (iVal == 0)
                {
                    return OptionChainsView.OM_FG_Par;
                }
                else if (iVal == 1)
                {
                    return OptionChainsView.OM_FG_Buy;
                }
                else if (iVal == 2)
                {
                    return OptionChainsView.OM_FG_Sell;
                }
                else
                {
                    return OptionChainsView.OM_FG_Par;
                }
            }
            else if (sKey == "4")
            {
                // Key "4" goes by sign. For example, 5 gives Up, -2 gives Down, and 0 or
                // unparseable text gives Par.
                if (iVal > 0)
                {
                    return OptionChainsView.OM_FG_Up;
                }
                else if (iVal < 0)
                {
                    return OptionChainsView.OM_FG_Down;
                }
                else
                {
                    return OptionChainsView.OM_FG_Par;
                }
            }
            else if (sKey == "Status")
            {
                // These are the same four codes that BackgroundColorConverter paints orange, and
                // they get black text here.
                if (iVal == 6 || iVal == 7 || iVal == 8 || iVal == 10)
                {
                    return System.Windows.Media.Brushes.Black;
                }
                else
                {
                    return OptionChainsView.OM_FG_Par;
                }
            }
            else
            {
                // This is the fallback for any other key, including null. Here 1 and 2 get the
                // highlight versions of Up and Down, and every other value gets the plain
                // highlight brush.
                if (iVal == 1)
                {
                    return OptionChainsView.OM_FG_Up_Highlight;
                }
                else if (iVal == 2)
                {
                    return OptionChainsView.OM_FG_Down_Highlight;
                }
                return OptionChainsView.OM_FG_Highlight;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
