/*
 * Picks a background brush for a quote by comparing its opening price with the previous close, and
 * returns white when the bound value is not a QuoteItemModel.
 */
namespace StockQuote.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using ViewModels;

    internal class OpenPriceBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// Both brushes are looked up once, when the type is first used, so resources changed later
        /// are not seen.
        /// </summary>
        private static readonly SolidColorBrush m_UpBrush = Application.Current.TryFindResource("OM_FG_Up") as SolidColorBrush;
        private static readonly SolidColorBrush m_DownBrush = Application.Current.TryFindResource("OM_FG_Down") as SolidColorBrush;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var quoteItem = value as QuoteItemModel;

            if (quoteItem != null)
            {
                // Equal prices count as up: an open of 100 against a close of 100 yields the up
                // brush.
                if (quoteItem.OpeningPriceLong >= quoteItem.YesterdayClosedPriceLong)
                    return m_UpBrush;
                else
                    return m_DownBrush;
            }

            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
