/*
 * Turns an integer-like bound value into a background Brush for WPF bindings, and the
 * ConverterParameter string picks which mapping table is used. The value is converted to text and
 * parsed as an int. Text that does not parse leaves the int at 0, so it gets the same brush as 0.
 * Most brushes are static members read from OptionChainsView, and a few come straight from the
 * Brushes class. ConvertBack never writes anything back, so the binding works one way only.
 */
using OptionChains.Views;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionChains.Converter
{
    internal class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null parameter gives a null key. It matches none of the named keys below and ends
            // in the final else branch.
            string sKey = (string)parameter;
            string sVal = value.ToString();
            int iVal = 0;

            // The TryParse result is discarded on purpose, because failure leaves iVal at 0, which
            // is the Par case in most tables.
            _ = int.TryParse(sVal, out iVal);

            // Keys "1" and "3" share one table. The values 0 to 4 each select their own
            // OptionTrader_BG brush, and anything else, such as 7 or -1, falls back to Par.
            if (sKey == "1" || sKey == "3")
            {
                if (iVal == 0)
                {
                    return OptionChainsView.OptionTrader_BG_Par;
                }
                else if (iVal == 1)
                {
                    return OptionChainsView.OptionTrader_BG_Up;
                }
                else if (iVal == 2)
                {
                    return OptionChainsView.OptionTrader_BG_Down;
                }
                else if (iVal == 3)
                {
                    return OptionChainsView.OptionTrader_BG_UpperLimit;
                }
                else if (iVal == 4)
                {
                    return OptionChainsView.OptionTrader_BG_LowerLimit;
                }
                else
                {
                    return OptionChainsView.OptionTrader_BG_Par;
                }
            }
            else if (sKey == "5")
            {
                // Key "5" only tells 1 and 2 apart, using brush3 and brush4. Every other value,
                // including 3 and 4, gets Par.
                if (iVal == 0)
                {
                    return OptionChainsView.OptionTrader_BG_Par;
                }
                else if (iVal == 1)
                {
                    return OptionChainsView.brush3;
                }
                else if (iVal == 2)
                {
                    return OptionChainsView.brush4;
                }
                else
                {
                    return OptionChainsView.OptionTrader_BG_Par;
                }
            }
            else if (sKey == "7")
            {
                // This is a sign test only. For example, -3 gives Green, while 0 and 5 both give
                // Red.
                if (iVal < 0)
                {
                    return System.Windows.Media.Brushes.Green;
                }
                else
                {
                    return System.Windows.Media.Brushes.Red;
                }
            }
            else if (sKey == "8")
            {
                var white_brush = System.Windows.Media.Brushes.White;

                // Key "8" stays white for everything except 3 and 4, which reuse the limit brushes
                // from the "1"/"3" table.
                if (iVal == 0)
                {
                    return white_brush;
                }
                else if (iVal == 1)
                {
                    return white_brush;
                }
                else if (iVal == 2)
                {
                    return white_brush;
                }
                else if (iVal == 3)
                {
                    return OptionChainsView.OptionTrader_BG_UpperLimit;
                }
                else if (iVal == 4)
                {
                    return OptionChainsView.OptionTrader_BG_LowerLimit;
                }
                else
                {
                    return white_brush;
                }
            }
            else if (sKey == "Status")
            {
                // Only these four codes get orange. Every other code gets Transparent, so whatever
                // is behind the cell shows through.
                if (iVal == 6 || iVal == 7 || iVal == 8 || iVal == 10)
                {
                    return System.Windows.Media.Brushes.Orange;
                }
                else
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
            }
            else
            {
                // This is the fallback for any other key, including null. Here 3 and 4 get the
                // highlight versions of the limit brushes, and every other value gets the general
                // highlight brush.
                if (iVal == 3)
                {
                    return OptionChainsView.OptionTrader_BG_UpperLimit_Highlight;
                }
                else if (iVal == 4)
                {
                    return OptionChainsView.OptionTrader_BG_LowerLimit_Highlight;
                }
                return OptionChainsView.OptionTrader_BG_Highlight;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing tells the binding engine to leave the source property unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
