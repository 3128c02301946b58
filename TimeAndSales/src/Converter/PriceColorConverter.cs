/*
 * Maps a row's price-colour code to a brush for WPF bindings. An int 1 gives the blue bid brush
 * and 2 the red ask brush. 0, any other number, a non-int value or an exception during conversion
 * gives ColorDefault. Converting back always throws NotSupportedException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;
using TimeAndSales.DataStruct;

namespace TimeAndSales.Converter
{
    [ValueConversion(typeof(TimeSalesData), typeof(SolidColorBrush))]
    class PriceColorConverter : IValueConverter
    {
        public static readonly SolidColorBrush ColorMarketBackAsk = new BrushConverter().ConvertFromString("#FFD0492D") as SolidColorBrush;
        public static readonly SolidColorBrush ColorMarketBackBid = new BrushConverter().ConvertFromString("#FF4584EF") as SolidColorBrush;
        /// <summary>
        /// This is the brush Func.GetResource returns for the key DataGridFG, read once when the
        /// class is first initialised.
        /// </summary>
        public static readonly SolidColorBrush ColorDefault = Func.GetResource("DataGridFG") as SolidColorBrush;

        public object Convert(object value, Type typeTarget, object param, CultureInfo culture)
        {
            try
            {
                if (value is int == true)
                {
                    int color = (int)value;
                    if (color == 1) { return ColorMarketBackBid; }
                    if (color == 2) { return ColorMarketBackAsk; }
                    if (color == 0) { return ColorDefault; }
                }
                return ColorDefault;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message + ex.StackTrace);
            }
            return ColorDefault;
        }

        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
