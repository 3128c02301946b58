/*
 * Chooses the quote grid's row style: GroupItemModel rows get GroupStyle, QuoteItemModel rows get
 * NormalStyle, and any other item falls back to the base StyleSelector result.
 */
using System.Windows;
using System.Windows.Controls;
using StockQuote.ViewModels;

namespace StockQuote.Views
{
    public class DataGridRowStyleSelecter : StyleSelector
    {
        public Style GroupStyle { get; set; }
        public Style NormalStyle { get; set; }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is GroupItemModel)
            {
                return GroupStyle;
            }
            else if (item is QuoteItemModel)
            {
                return NormalStyle;
            }
            return base.SelectStyle(item, container);
        }
    }
}
