/*
 * Chooses a row style by item type: GroupItemModel rows get GroupStyle, QuoteItemModel rows get
 * NormalStyle, and anything else goes to the base selector.
 */
using FuturesMarketGrid.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace FuturesMarketGrid.Views
{
    public class DataGridRowStyleSelecter: StyleSelector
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
            // The base StyleSelector returns null, which leaves the row on its default style.
            return base.SelectStyle(item, container);
        }

    }
}
