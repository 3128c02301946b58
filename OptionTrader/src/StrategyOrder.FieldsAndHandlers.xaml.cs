/*
 * Holds the strategy order panel's shared static state and the WPF event handlers for its order
 * rows. Each row's control carries its OrderData in Tag, and the handlers read it back to open an
 * order box, set the order type, or toggle analysis on every entry in Common.orderDatas.
 * Subscribed symbols are recorded in list_sub_symbols, so UnSubAllSymbols can release their quote,
 * Greeks and custom Greeks feeds and then empty the list. Price and quantity boxes accept only
 * positive-number input and block clipboard commands. Most handlers catch exceptions and log them
 * rather than let them propagate.
 */
using CommonControl;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static I4Framework.Define;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NewOrderBox;
using TCoreAPI;
using System.Threading;

namespace OptionTrader
{
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        public static StrategyOrder self = null;
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        public static TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI = null;
        /// <summary>
        /// Symbols with live quote subscriptions. UnSubAllSymbols walks this list and then clears
        /// it.
        /// </summary>
        static List<string> list_sub_symbols = new List<string>();
        static List<string> list_sub_symbols_custom_greeks = new List<string>();
        public static string scenarioSelect = "";
        public static SOData sodata = new SOData();
        public static Window analysisWindow = null;
        public static string m_greeksColumnType = "1";

        // Thread-safe Greeks cache
        public static ConcurrentDictionary<string, List<decimal>> dict_greeksList = new ConcurrentDictionary<string, List<decimal>>();

        private void text_price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                if (tb != null)
                {
                    if (tb.Tag != null)
                    {
                        OrderData od = tb.Tag as OrderData;
                        // Only a positive quantity opens the order box, and that quantity is
                        // passed along. A zero or negative Qty does nothing.
                        if (od.Qty > 0)
                        {
                            Common.ShowOrderBox(od.Symbol, od.Side, od.Qty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                OrderData od = btn.Tag as OrderData;
                if (od != null)
                {
                    //=== 下New Order單
                    if (I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                    {
                        Common.ShowOrderBox2(od.Symbol, od.Side);
                    }
                    else
                    {
                        Common.ShowOrderBox(od.Symbol, od.Side);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool. Only true marks every row for analysis, so both
                // false and null clear the flag on all rows.
                if ((sender as CheckBox).IsChecked == true)
                {
                    foreach (OrderData item in Common.orderDatas)
                    {
                        item.IsAnalysis = true;
                    }
                }
                else
                {
                    foreach (OrderData item in Common.orderDatas)
                    {
                        item.IsAnalysis = false;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem != null)
                {
                    if (cb.Tag != null)
                    {
                        ComboBoxItem cbi = cb.SelectedItem as ComboBoxItem;
                        OrderData od = cb.Tag as OrderData;
                        if (cbi != null && od != null)
                        {
                            // The selected item's Tag must hold an integer string. A non-numeric
                            // Tag throws here, the catch logs it, and OrderType keeps its old
                            // value.
                            od.OrderType = Int32.Parse(cbi.Tag.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true rejects the typed text. For example, a letter fails
            // Common.IsTextAllowed_PosNum and never reaches the box.
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        private void text_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same filter as the limit price box, but using the positive-integer check.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text does not raise PreviewTextInput, so blocking Copy, Cut and Paste stops
            // clipboard input from bypassing the numeric filters.
            if (e.Command == ApplicationCommands.Copy ||
                    e.Command == ApplicationCommands.Cut ||
                    e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }


        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // AddOrder takes a parameter list of an OptionData, a string and an int. The same list
            // is cleared and refilled for the second leg before ReSendOrder runs.
            List<object> loParam = new List<object>();
            OptionData opdata = new OptionData("TC.O.SSE.510500.202402.P.4.7", 4.7M);
            loParam.Add(opdata);
            loParam.Add("1");
            loParam.Add(1);
            AddOrder(loParam);

            loParam.Clear();
            opdata = new OptionData("TC.O.SSE.510500.202406.P.4.7", 4.7M);
            loParam.Add(opdata);
            loParam.Add("2");
            loParam.Add(1);
            AddOrder(loParam);

            ReSendOrder();
        }
        private void UnSubAllSymbols()
        {
            try
            {
                // For each symbol, the plain quote, Greeks and custom Greeks subscriptions are
                // released in turn.
                foreach (string item in StrategyOrder.list_sub_symbols)
                {
                    TCoreAPI.Quote.UnSubSymbol(StrategyOrder.QuoteAPI, 1, item);
                    TCoreAPI.Quote.UnSubGreeks(StrategyOrder.QuoteAPI, item, "");
                    UnSubCustomGreeks(item, 0);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // This Clear sits outside the try, so the list is emptied even if an unsubscribe call
            // throws partway through the loop.
            StrategyOrder.list_sub_symbols.Clear();
        }
    }
}
