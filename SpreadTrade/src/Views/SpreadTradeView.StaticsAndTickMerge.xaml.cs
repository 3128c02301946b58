/*
 * Part of a WPF trading widget: it holds service handles and display brushes, shows or hides
 * margin-grid columns by tag, and regroups the price ladder when the user picks a tick-merge size.
 * A cmbTick selection sets nMergeTick to the selected index plus one and sets the merge indicator
 * color. MergeTick then re-centers on the current trading price and rebuilds prices, quantities,
 * bid/ask rows, colors and the grid, in that order. Errors in both paths are logged, not rethrown.
 * Every static field is shared by all instances of the view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadTrade.DataModels;

namespace SpreadTrade.Views
{
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        #region fields

        /// <summary>
        /// These services are read from SpreadTradeModule once, when this type initializes, so
        /// later changes to the module's values are not seen here.
        /// </summary>
        private static readonly ICommonLogs commonLogs = SpreadTradeModule.CommonLogs;
        public static readonly IOrderService TradeAPI = SpreadTradeModule.OrderService;
        private static readonly IAccountService AccountAPI = SpreadTradeModule.AccountService;
        private static readonly IQuoteService QuoteAPI = SpreadTradeModule.QuoteService;

        /// <summary>
        /// Public, mutable and static, so a change made by one view is seen by all others.
        /// </summary>
        public static int StopPriceType = 1;
        public static SolidColorBrush OM_FG_Par = (SolidColorBrush)new BrushConverter().ConvertFromString("#d1d1d1");
        public static SolidColorBrush OM_FG_Up = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Down = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        public static SolidColorBrush OM_FG_UpperLimit = Brushes.White;
        public static SolidColorBrush OM_FG_LowerLimit = Brushes.White;
        public static SolidColorBrush OM_FG_Up_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF6666");
        public static SolidColorBrush OM_FG_Down_Highlight = Brushes.Lime;
        public static SolidColorBrush OM_FG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#2D9DCF");
        public static SolidColorBrush OM_BG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#902525");
        public static SolidColorBrush OM_BG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#0B7BAF");

        public static SolidColorBrush OptionTrader_BG_Par = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Up = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Down = Brushes.Transparent;
        /// <summary>
        /// Eight-digit hex strings include an alpha byte, so these limit backgrounds are drawn
        /// partly transparent.
        /// </summary>
        public static SolidColorBrush OptionTrader_BG_UpperLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88FF0000");
        public static SolidColorBrush OptionTrader_BG_LowerLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88008000");
        public static SolidColorBrush OptionTrader_BG_UpperLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#D0492D");
        public static SolidColorBrush OptionTrader_BG_LowerLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");


        #endregion

        #region 欄位設定
        private void SetColumnVisibility(string key, string val)
        {
            // Only the first column whose Tag text equals key is changed, because of the break
            // after the match; columns without a tag are skipped.
            foreach (ColumnDefinition cd in PART_MarginGrid.ColumnDefinitions)
            {
                if (cd.Tag != null && cd.Tag.ToString() == key)
                {
                    // Only the exact string "1" shows the column at one star width; any other
                    // value, null included, collapses it to zero width.
                    if (val == "1")
                    {
                        cd.Width = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        cd.Width = new GridLength(0);
                    }
                    break;
                }
            }
        }
        #endregion

        #region 價、買、賣量切換
        private void floatingTipMergeTick_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void cmbTick_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A SelectedIndex of 0 gives 1, meaning no merge, and index 2 gives 3. With no
                // selection the index is -1, which gives 0, and the indicator then turns red.
                nMergeTick = cmbTick.SelectedIndex + 1;
                if (nMergeTick == 1)
                {
                    viewModel.MergeTickColor = Brushes.White;
                }
                else
                {
                    viewModel.MergeTickColor = Brushes.Red;
                }
                MergeTick();
            }
            catch (Exception ex)
            {
                // Logged at Info level with a null sender, so a failure leaves the previous merge
                // state as it was.
                Func.SystemLogger(LogStatus.Info, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void MergeTick()
        {
            try
            {
                // The ladder is re-centered on the live trading price before the price units are
                // rebuilt, because UpdateListPriceUnit is called with this center.
                nCenterPrice = tradingPrice;
                UpdateListPriceUnit(nCenterPrice, SubedSymbol);
                UpdateListQty();
                UpdateBidAskList(SubedSymbol, AskPriceVolume, BidPriceVolume);

                // Counted only after the list updates above have run, so the color and grid
                // refresh that follow use the new row count.
                nGridDataCount = QuoteDataGridItemsSource.Count();

                UpdateListColor(false);
                UpdateBidAskGrid();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
