/*
 * Drives the quote ladder of the flash order box: it fills each price row's bid and ask volumes,
 * markers and color indexes from the current book, subscribes and unsubscribes quotes and Greeks
 * for one symbol at a time, and adapts the position-effect and time-in-force pickers to the symbol
 * and account. Prices travel as longs scaled by 10^10; GetUpPrice and GetDownPrice convert them to
 * decimal, step them through Util.GetPriceByTick and cache the scaled result, which the ladder
 * refresh uses to bound merged rows. DoSubSymbol records SubedSymbol and old_symbol so repeat
 * calls are skipped, and DoUnSubSymbol only releases the symbol actually held. Picker changes are
 * posted to the Dispatcher at ContextIdle, so they run later on the UI thread. Execution reports
 * are filtered by account and symbol and queued for a worker that is created on the first report
 * and resumed afterwards, while right-clicks on report cells cancel working orders on that side at
 * the row's price and its merged prices.
 */
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Concurrent; // .NET Framework 4.8 支援
using System.Windows.Threading;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;
using TCoreAPI;
using System.Windows.Media.Animation;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite 
    {
        #region UpdateBidAskList_Greeks_Color
        /// <summary>
        /// Rebuilds every row of QuoteDataGridItemsSource in place: clears markers and quantities,
        /// then sets price markers, bid and ask volumes and all color indexes from the form's price
        /// fields. Each row runs in its own try, so an exception on one row is logged and the loop
        /// goes on with the next. The volumes are read from the BidPriceVolume and AskPriceVolume
        /// members; the two dictionary arguments only decide whether the book is blanked.
        /// </summary>
        private void UpdateBidAskList_Greeks_Color(string symbol, ConcurrentDictionary<long, int> askPriceVolume, ConcurrentDictionary<long, int> bidPriceVolume, bool updateGreeks = false)
        {
            try
            {
                if (QuoteDataGridItemsSource == null)
                {
                    // Without a bound row collection there is nothing to paint.
                    return;
                }

                string strPrice = "";
                // A null book on either side blanks the Bid and Ask columns of every row and
                // leaves markers, volumes and colors as they were.
                if (askPriceVolume == null || bidPriceVolume == null)
                {

                    for (int i = 0; i <= QuoteDataGridItemsSource.Count - 1; i++)
                    {
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].Ask = "";
                    }
                    return;
                }

                // upPrice and downPrice hold the outer bounds of the merged bucket for the current
                // row. upPrice is not recomputed on the first row, so it keeps its starting 0
                // there; downPrice is not recomputed on the last row, so it keeps the value left
                // by the previous row.
                long upPrice = 0;
                long downPrice = 100000000000000;

                // Quote

                for (int i = 0; i <= QuoteDataGridItemsSource.Count - 1; i++)
                {
                    try
                    {
                        // Markers, quantities and change-price buttons are reset first so that
                        // values from the previous call never stay on rows whose price no longer
                        // matches.
                        QuoteDataGridItemsSource[i].PriceNote1 = "";
                        QuoteDataGridItemsSource[i].PriceNote2 = "";
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].Ask = "";
                        QuoteDataGridItemsSource[i].BuyChangeOrderPriceVisibility = Visibility.Collapsed;
                        QuoteDataGridItemsSource[i].SellChangeOrderPriceVisibility = Visibility.Collapsed;

                        var price = QuoteDataGridItemsSource[i].PriceLong;
                        if (i > 0)
                        {
                            // With nMergeTick = 5 and a tick of 1, a row priced 100 (scaled
                            // 1000000000000) gets upPrice 105 and downPrice 95, which bound its
                            // merged bid and ask buckets below.
                            upPrice = GetUpPrice(Symbol, price, nMergeTick);
                        }
                        if (i < QuoteDataGridItemsSource.Count - 1)
                        {
                            downPrice = GetDownPrice(Symbol, price, nMergeTick);
                        }

                        // A marker is applied only when its source price is set, since
                        // long.MinValue marks an unset price. H and L are appended, so one row can
                        // read OHL; PriceNote2 takes YC over YS when yClosedPrice and
                        // referencePrice coincide.
                        if (price == openingPrice && openingPrice != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].PriceNote1 = "O";
                        }
                        if (price == highPrice && highPrice != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].PriceNote1 += "H";
                        }
                        if (price == lowPrice && lowPrice != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].PriceNote1 += "L";
                        }
                        if (price == yClosedPrice && yClosedPrice != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].PriceNote2 = "YC";
                        }
                        else if (price == referencePrice && referencePrice != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].PriceNote2 = "YS";
                        }

                        // strPrice is the row's text price, the key for the string-keyed
                        // dictPriceVolBid and dictPriceVolAsk, while PriceLong keys the book
                        // dictionaries.
                        int tempValue = 0;
                        strPrice = QuoteDataGridItemsSource[i].Price;

                        // Without compression or tick merging each row shows only the exact bid
                        // quantity at its own price, plus UpVol from dictPriceVolBid.
                        if (compressLevel == 0 && nMergeTick == 1)
                        {
                            int tempBid;
                            if (BidPriceVolume.TryGetValue(price, out tempBid))
                            {
                                QuoteDataGridItemsSource[i].Bid = tempBid.ToString();
                            }

                            int tempbid;
                            if (dictPriceVolBid.TryGetValue(strPrice, out tempbid))
                            {
                                QuoteDataGridItemsSource[i].UpVol = tempbid;
                            }
                        }
                        else
                        {
                            // In merged mode the row sums every positive bid at p with price <= p
                            // < upPrice. Example: bids {104: 3, 102: 2, 99: 7} on row 100 with
                            // upPrice 105 give Bid "5"; 99 is counted by a lower row. Zero or
                            // negative quantities are skipped.
                            try
                            {
                                // The keys are copied into a list before lookup; if a key
                                // disappears between the copy and the indexer,
                                // KeyNotFoundException is logged by the catch and the row keeps
                                // the partial sum. The descending order does not change the total.
                                List<long> sortedBuyOrders = BidPriceVolume.Keys.ToList().OrderByDescending(Price => Price).ToList();

                                foreach (long p in sortedBuyOrders)
                                {
                                    int value = BidPriceVolume[p];

                                    if (value > 0 && p < upPrice && p >= price)
                                    {
                                        // Bid starts as an empty string, which int.TryParse turns
                                        // into 0, so the first match writes just its own quantity.
                                        int.TryParse(QuoteDataGridItemsSource[i].Bid, out tempValue);
                                        tempValue += value;
                                        QuoteDataGridItemsSource[i].Bid = tempValue.ToString();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                commonLogs.Error(this, e);
                            }
                        }

                        // Same exact-price rule for the ask side, with DnVol taken from
                        // dictPriceVolAsk.
                        if (compressLevel == 0 && nMergeTick == 1)
                        {
                            int tempAsk;
                            if (AskPriceVolume.TryGetValue(price, out tempAsk))
                            {
                                QuoteDataGridItemsSource[i].Ask = tempAsk.ToString();
                            }

                            int tempaskPriceVolume;
                            if (dictPriceVolAsk.TryGetValue(strPrice, out tempaskPriceVolume))
                            {
                                QuoteDataGridItemsSource[i].DnVol = tempaskPriceVolume;
                            }
                        }
                        else
                        {
                            // Asks are bucketed downward: a row sums positive asks at p with
                            // downPrice < p <= price. Example: asks {100: 4, 97: 1, 95: 6} on row
                            // 100 with downPrice 95 give Ask "5"; 95 is counted by the next row
                            // down.
                            try
                            {
                                List<long> sortedSellOrders = AskPriceVolume.Keys.ToList().OrderBy(Price => Price).ToList();

                                foreach (long p in sortedSellOrders)
                                {
                                    int value = AskPriceVolume[p];

                                    if (value > 0 && p <= price && p > downPrice)
                                    {
                                        int.TryParse(QuoteDataGridItemsSource[i].Ask, out tempValue);
                                        tempValue += value;
                                        QuoteDataGridItemsSource[i].Ask = tempValue.ToString();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                commonLogs.Error(this, e);
                            }
                        }

                        // The order background is changed only on rows with no Buy or Sell text,
                        // so rows carrying orders keep whatever Color_OrderBack they already have.
                        // Among the others, the traded-price row gets the mid color and the rest
                        // the default.
                        long px = QuoteDataGridItemsSource[i].PriceLong;
                        if (px == tradingPrice)
                        {
                            if (
                            string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Buy)
                            && string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Sell)
                            )
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)gridColorIndex.gci_PriceMidOrderBack;
                            }
                        }
                        else if (string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Buy)
                            && string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Sell)
                            )
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)gridColorIndex.gci_PriceDefaultBack;
                        }

                        // Only the rows equal to bestBid and bestAsk get the highlight colors;
                        // every other row is reset to the plain side color on each call.
                        if (px == bestBid)
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)gridColorIndex.gci_PriceBidHighlight;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)gridColorIndex.gci_PriceBid;
                        }
                        if (px == bestAsk)
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)gridColorIndex.gci_PriceAskHighlight;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)gridColorIndex.gci_PriceAsk;
                        }

                        // Color_Price is reset to the split color and then overridden in order by
                        // last trade, long average price and short average price, so the short
                        // average wins when several match the same row.
                        QuoteDataGridItemsSource[i].Color_TAsk = (int)gridColorIndex.gci_PriceGridAskTotal;
                        QuoteDataGridItemsSource[i].Color_TBid = (int)gridColorIndex.gci_PriceGridBidTotal;
                        QuoteDataGridItemsSource[i].Color_Price = (int)gridColorIndex.gci_PriceSplit;
                        QuoteDataGridItemsSource[i].Color_Up2 = 0;
                        QuoteDataGridItemsSource[i].Color_Down2 = 0;

                        if (QuoteDataGridItemsSource[i].PriceLong == tradingPrice && QuoteDataGridItemsSource[i].PriceLong != long.MinValue)
                        {
                            QuoteDataGridItemsSource[i].Color_Price = (int)gridColorIndex.gci_PriceLast;
                        }

                        // High and low colors compare the text price with strHighPrice and
                        // strLowPrice, so they depend on both strings using the same format as the
                        // row's Price.
                        if (QuoteDataGridItemsSource[i].Price == strHighPrice && QuoteDataGridItemsSource[i].Price != "")
                        {
                            QuoteDataGridItemsSource[i].Color_Up2 = (int)gridColorIndex.gci_PriceHigh;
                        }

                        if (QuoteDataGridItemsSource[i].Price == strLowPrice && QuoteDataGridItemsSource[i].Price != "")
                        {
                            QuoteDataGridItemsSource[i].Color_Down2 = (int)gridColorIndex.gci_PriceLow;
                        }

                        // Average prices arrive as decimal text and are scaled by 10^10 to compare
                        // with PriceLong; "175.5" becomes 1755000000000. Unparsable text leaves 0,
                        // which only matches a row priced at 0.
                        decimal longAvgPrice = 0;
                        decimal.TryParse(SelectedAccount.LongAvgPriceString, out longAvgPrice);
                        decimal shortAvgPrice = 0;
                        decimal.TryParse(SelectedAccount.ShortAvgPriceString, out shortAvgPrice);
                        if ((decimal)QuoteDataGridItemsSource[i].PriceLong == longAvgPrice * 10000000000m)
                        {
                            QuoteDataGridItemsSource[i].Color_Price = (int)gridColorIndex.gci_PriceLongOpen;
                        }
                        if ((decimal)QuoteDataGridItemsSource[i].PriceLong == shortAvgPrice * 10000000000m)
                        {
                            QuoteDataGridItemsSource[i].Color_Price = (int)gridColorIndex.gci_PriceShortOpen;

                        }
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Resets every row's order and report columns (match and working quantities, Buy and Sell
        /// text, OCO and report colors, report bar widths) while leaving the quote Bid, Ask and
        /// markers alone. QuoteDataGridItemsSource must be non-null here.
        /// </summary>
        private void ClearBidAskQty()
        {
            for (int i = 0; i <= QuoteDataGridItemsSource.Count - 1; i++)
            {
                QuoteDataGridItemsSource[i].BuyMatch = "";
                QuoteDataGridItemsSource[i].BuyWork = "";
                QuoteDataGridItemsSource[i].BuyMatch2 = "";
                QuoteDataGridItemsSource[i].BuyWork2 = "";

                QuoteDataGridItemsSource[i].Color_Report = 0;
                QuoteDataGridItemsSource[i].Color_Report2 = 0;
                // All three order-background colors go back to the default, so the ladder refresh,
                // which repaints Color_OrderBack only on rows without Buy or Sell text, starts
                // from a uniform state.
                QuoteDataGridItemsSource[i].Color_OrderBack = (int)gridColorIndex.gci_PriceDefaultBack;
                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)gridColorIndex.gci_PriceDefaultBack;
                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)gridColorIndex.gci_PriceDefaultBack;
                QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                QuoteDataGridItemsSource[i].Buy = "";
                QuoteDataGridItemsSource[i].Sell = "";

                // A zero GridLength collapses the buy and sell report bars.
                QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
            }
        }
        #endregion


        /// <summary>
        /// Points the ladder at a new symbol: normalizes it with ConvertFromHOT, loads tick size
        /// and decimal count, subscribes quotes and Greeks, and posts the position-effect picker
        /// update to the UI thread. A repeated call for the symbol already in SubedSymbol stops
        /// after re-stamping the rows, so subscriptions are not repeated. Exceptions are logged and
        /// swallowed.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                {
                    return;
                }
                symbol = ConvertFromHOT(symbol);
                // Rows are stamped with the Symbol member, not with the converted argument, and
                // this runs before the duplicate check, so it also happens for a symbol already
                // subscribed. The lock only excludes other code that locks the same collection
                // instance.
                lock (QuoteDataGridItemsSource)
                {
                    List<QuoteDataViewModel> dataList = QuoteDataGridItemsSource.Cast<QuoteDataViewModel>().ToList();
                    foreach (QuoteDataViewModel instanceData in dataList)
                    {
                        instanceData.Symbol = Symbol;
                    }
                }

                if (!string.IsNullOrEmpty(SubedSymbol) && SubedSymbol == symbol)
                {
                    return;
                }
                string strQuotePrice = "";

                strQuotePrice = Util.GetSingleInstrumentInfo("2", symbol);

                // digit_len counts the digits after the decimal point of the parsed tick: "0.05"
                // gives 2, "5" gives 0, and "0.050" gives 3 because decimal keeps trailing zeros.
                // When parsing fails the tick falls back to 0.01 while digit_len stays -1.
                digit_len = -1;
                ticksize = 0.01M;
                decimal parsedTick;
                if (decimal.TryParse(strQuotePrice, out parsedTick))
                {
                    ticksize = parsedTick;
                    string tempTxt = ticksize.ToString();
                    if (tempTxt.IndexOf('.') > 0)
                    {
                        digit_len = tempTxt.Length - tempTxt.IndexOf('.') - 1;
                    }
                    else
                    {
                        digit_len = 0;
                    }
                }
                // Subscription state is recorded before QuoteAPI is called, so if a subscribe call
                // throws, SubedSymbol still holds the symbol and a repeat call with it returns
                // early.
                SubedSymbol = symbol;
                QuoteSummary.ClearData();
                QuoteSummary.Symbol = SubedSymbol;
                SelectedAccount.Symbol = SubedSymbol;
                // 訂閱商品。

                QuoteAPI.SubSymbol(symbol);

                // 訂閱希臘值。
                QuoteAPI.SubGreeks(symbol, "");

                // For symbols starting with TC.O the underlying is also subscribed, provided
                // QuoteSummary already knows it at this point; DoUnSubSymbol does the reverse.
                if (symbol.StartsWith("TC.O") && !string.IsNullOrEmpty(QuoteSummary.Underlying))
                {
                    QuoteAPI.SubSymbol(QuoteSummary.Underlying);
                }

                bSetScoll = true;

                // 設定Position Effect
                Util.InstrumentInfo dtInstrumentInfo = Util.GetInstrumentInfo(symbol);
                // PositionEffect is a ';'-separated list of codes; an empty string is treated
                // below as allowing both the C and O groups.
                string strPositionEffect = dtInstrumentInfo.PositionEffect;

                commonLogs.Debug(this, "[DoSubSymbol] symbol=" + symbol + " PositionEffect=" + strPositionEffect);
                string[] arrPositionEffect = strPositionEffect.Split(';');

                // The picker is changed at ContextIdle priority, so this runs on the UI thread
                // after the method returns; the closure uses the local symbol and
                // arrPositionEffect captured here.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                {
                    // Symbols under TC.S. hide the picker and shrink its grid column to zero
                    // width; item visibility below is still computed for them.
                    if (symbol.StartsWith("TC.S."))
                    {
                        combobox_PositionEffect.Visibility = Visibility.Collapsed;

                        grid_order_setting.ColumnDefinitions[0].Width = new GridLength(0);
                    }
                    else
                    {
                        combobox_PositionEffect.Visibility = Visibility.Visible;

                        grid_order_setting.ColumnDefinitions[0].Width = new GridLength(1.1, GridUnitType.Star);

                    }

                    // Code C, or an empty list, shows tag 1 for most exchanges but tags 2 and 3
                    // instead of 1 for symbols containing .SHFE. or .INE.; without C all three are
                    // hidden.
                    if (arrPositionEffect.Contains("C") || strPositionEffect == "")
                    {
                        if (symbol.Contains(".SHFE.") || symbol.Contains(".INE."))
                        {
                            foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                            {
                                if (tcbi.Tag.ToString() == "2" || tcbi.Tag.ToString() == "3")
                                {
                                    tcbi.Visibility = Visibility.Visible;
                                }
                                else if(tcbi.Tag.ToString() == "1")
                                {
                                    tcbi.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                            {
                                if (tcbi.Tag.ToString() == "2" || tcbi.Tag.ToString() == "3")
                                {
                                    tcbi.Visibility = Visibility.Collapsed;
                                }
                                else if (tcbi.Tag.ToString() == "1")
                                {
                                    tcbi.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "1" || tcbi.Tag.ToString() == "2" || tcbi.Tag.ToString() == "3")
                            {
                                tcbi.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    // Codes A or AC show tags 4 and 401; the exchange rules further down may hide
                    // 401 again.
                    if (arrPositionEffect.Contains("A") || arrPositionEffect.Contains("AC"))
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "4" || tcbi.Tag.ToString() == "401")
                            {
                                tcbi.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "4" || tcbi.Tag.ToString() == "401")
                            {
                                tcbi.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    // Code O, or an empty list, controls tag 0.
                    if (arrPositionEffect.Contains("O") || strPositionEffect == "")
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "0")
                            {
                                tcbi.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "0")
                            {
                                tcbi.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    // 期貨再轉帳
                    if (symbol.StartsWith("TC.F.TWF") || symbol.StartsWith("TC.O.TWF"))
                    {
                        // Tag 401 is hidden for TWF futures and options and for anything that is
                        // not a TC.F or TC.O symbol, so it stays visible only for other futures
                        // and options that allow A or AC.
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "401")
                            {
                                tcbi.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else if (!symbol.StartsWith("TC.F") && !symbol.StartsWith("TC.O"))
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "401")
                            {
                                tcbi.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    //上海/深圳 行權和自動平倉限制
                    if ((symbol.StartsWith("TC.O.SSE.") || symbol.StartsWith("TC.O.SZSE.")) && symbol.Contains(".C."))
                    {
                        // Tags 10 and 11 are shown only for SSE or SZSE options whose symbol
                        // contains .C.; every other symbol hides them.
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "10" || tcbi.Tag.ToString() == "11")
                            {
                                tcbi.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Tag.ToString() == "10" || tcbi.Tag.ToString() == "11")
                            {
                                tcbi.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    // Order matters: a selection that just became hidden is cleared first, then
                    // the first visible item in list order is selected. If no item is visible the
                    // picker is left without a selection.
                    if (combobox_PositionEffect.SelectedItem != null && (combobox_PositionEffect.SelectedItem as ComboBoxItem).Visibility == Visibility.Collapsed)
                    {
                        combobox_PositionEffect.SelectedIndex = -1;
                    }

                    if (combobox_PositionEffect.SelectedItem == null)
                    {
                        foreach (ComboBoxItem tcbi in this.combobox_PositionEffect.Items)
                        {
                            if (tcbi.Visibility == Visibility.Visible)
                            {
                                combobox_PositionEffect.SelectedItem = tcbi;
                                break;
                            }
                        }
                    }
                });

                // Trade preferences and the order-type matrix are reloaded on the first symbol,
                // and afterwards only when the first four dot-separated segments change. Example:
                // A.B.C.D.E1 to A.B.C.D.E2 keeps the prefix A.B.C.D and skips the reload, while
                // A.B.C.X.E1 triggers it.
                if (old_symbol != symbol)
                {
                    if (string.IsNullOrEmpty(old_symbol))
                    {
                        GetTradePreferenceSetting(symbol);
                        GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, true);
                    }
                    else //symbol != old_symbol
                    {
                        string[] arr_temp = old_symbol.Split('.');
                        string[] arr_temp2 = symbol.Split('.');

                        string temp = "";
                        if (arr_temp.Length > 0)
                        {
                            temp += arr_temp[0];
                        }
                        if (arr_temp.Length > 1)
                        {
                            temp = temp + "." + arr_temp[1];
                        }
                        if (arr_temp.Length > 2)
                        {
                            temp = temp + "." + arr_temp[2];
                        }
                        if (arr_temp.Length > 3)
                        {
                            temp = temp + "." + arr_temp[3];
                        }

                        string temp2 = "";
                        if (arr_temp2.Length > 0)
                        {
                            temp2 += arr_temp2[0];
                        }
                        if (arr_temp2.Length > 1)
                        {
                            temp2 = temp2 + "." + arr_temp2[1];
                        }
                        if (arr_temp2.Length > 2)
                        {
                            temp2 = temp2 + "." + arr_temp2[2];
                        }
                        if (arr_temp2.Length > 3)
                        {
                            temp2 = temp2 + "." + arr_temp2[3];
                        }

                        if (temp != temp2)
                        {
                            GetTradePreferenceSetting(symbol);
                            GetOrderTypeMatrix(SelectedAccount.Account,SelectedAccount.BrokerID,true);
                        }
                    }
                }

                // old_symbol is only updated once the method gets past the duplicate check.
                old_symbol = symbol;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Releases the quote and Greek subscriptions only when symbol equals the one in
        /// SubedSymbol; any other value, including a second call after the first cleared it, does
        /// nothing.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(SubedSymbol) || SubedSymbol != symbol)
                {
                    return;
                }
                // SubedSymbol is cleared before the API calls, so a later DoSubSymbol with the
                // same symbol subscribes again even if an unsubscribe call throws.
                SubedSymbol = "";
                QuoteSummary.Symbol = SubedSymbol;
                SelectedAccount.Symbol = SubedSymbol;
                // 退訂商品。
                QuoteAPI.UnSubSymbol(symbol);

                // 退訂希臘值。
                QuoteAPI.UnSubGreeks(symbol, "");

                // Uses QuoteSummary.Underlying as it stands when this runs.
                if (symbol.StartsWith("TC.O") && !string.IsNullOrEmpty(QuoteSummary.Underlying))
                {
                    QuoteAPI.UnSubSymbol(QuoteSummary.Underlying);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Returns the scaled price jump ticks above price: the long is divided by 10^10, passed
        /// jump times through Util.GetPriceByTick with +1, then multiplied back and cast to long.
        /// long.MinValue gives 0; on an exception the input price comes back unchanged and nothing
        /// is cached.
        /// </summary>
        private long GetUpPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue) { return 0; }

                // The key includes symbol and jump, so the same price under another symbol or
                // merge step gets its own entry in dict_upPrice, where results stay once computed.
                var strKey = symbol + "," + price.ToString() + "," + jump.ToString();
                Int64 upP;
                if (dict_upPrice.TryGetValue(strKey, out upP))
                {
                    return upP;
                }

                decimal iprice = (decimal)price / 10000000000m;
                for (int i = 1; i <= jump; i++)
                {
                    iprice = Util.GetPriceByTick(symbol, iprice, 1);
                }
                // The cast truncates toward zero, dropping any fraction beyond the tenth decimal
                // place of the decimal price.
                Int64 rtnP = (Int64)(iprice * 10000000000m);
                dict_upPrice[strKey] = rtnP;
                return rtnP;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return price;
        }

        /// <summary>
        /// Steps down with -1 instead of +1 and caches in dict_downPrice, a separate dictionary, so
        /// up and down results never collide. Example: price 1000000000000 (100) with jump 2, if
        /// each step moves 0.5, gives 99 and returns 990000000000. Same edge cases: long.MinValue
        /// returns 0, an exception returns price.
        /// </summary>
        private long GetDownPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue) { return 0; }

                var strKey = symbol + "," + price.ToString() + "," + jump.ToString();
                Int64 upP;
                if (dict_downPrice.TryGetValue(strKey, out upP))
                {
                    return upP;
                }

                decimal iprice = (decimal)price / 10000000000m;
                for (int i = 1; i <= jump; i++)
                {
                    iprice = Util.GetPriceByTick(symbol, iprice, -1);
                }
                Int64 rtnP = (Int64)(iprice * 10000000000m);
                dict_downPrice[strKey] = rtnP;
                return rtnP;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return price;
        }

        // 滑鼠點擊下單回報-買入
        private void Grid_MouseLeftButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            // A left click on a buy report cell is forwarded to Grid_MouseLeftButtonDown_Bid with
            // the same Grid and null event args, so it acts like a click on that row's bid cell.
            try
            {
                Grid grid = sender as Grid;
                if (grid == null)
                {
                    return;
                }
                QuoteDataViewModel vm = (QuoteDataViewModel)grid.Tag;
                decimal temp = 0;

                decimal.TryParse(vm.Price, out temp);
                Grid_MouseLeftButtonDown_Bid(grid, null);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            // Marking the event handled stops it bubbling to parent elements; a sender that is not
            // a Grid returns inside the try before this, leaving the event unhandled.
            e.Handled = true;
        }

        // 滑鼠點擊下單回報-賣出
        private void Grid_MouseLeftButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {

            // Sell-side counterpart: forwards to Grid_MouseLeftButtonDown_Ask and marks the event
            // handled the same way.
            try
            {
                Grid grid = sender as Grid;
                if (grid == null)
                {
                    return;
                }
                QuoteDataViewModel vm = (QuoteDataViewModel)grid.Tag;
                decimal temp = 0;

                decimal.TryParse(vm.Price, out temp);
                Grid_MouseLeftButtonDown_Ask(grid, null);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Cancels every order on the given side that still has LeavesQty &gt; 0 at the row's
        /// price, then at each price listed for that row in dict_bid_merge_price or
        /// dict_ask_merge_price, so a merged row cancels the orders it aggregates. A price text
        /// that does not parse stops before any cancel.
        /// </summary>
        private void MouseRightButtonDown_Report(object sender, MouseButtonEventArgs e, Puzzle.Predefine.Domains.Services.Order.BSType bsType)
        {
            try
            {
                // The Grid's Tag must hold the row's QuoteDataViewModel; otherwise the
                // NullReferenceException is logged by the catch and nothing is cancelled.
                string rpPrice = ((sender as Grid).Tag as QuoteDataViewModel).Price;
                commonLogs.Debug(this, "[MouseRightButtonDown_Report] Price = " + rpPrice.ToString());
                decimal originalPriceDeciaml;
                if (!decimal.TryParse(rpPrice, out originalPriceDeciaml))
                {
                    return;
                }
                // Reports are looked up by decimal row price; orders with no remaining quantity
                // are not sent a cancel.
                foreach (var item in reportHelper.GetExecutionReportList(originalPriceDeciaml).Where(o => o.BSType == bsType && o.LeavesQty > 0))
                {
                    CancelReport(item.ReportID);
                }


                if (bsType == Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                {
                    if (dict_bid_merge_price.ContainsKey(originalPriceDeciaml))
                    {
                        foreach (var priceDec in dict_bid_merge_price[originalPriceDeciaml])
                        {
                            foreach (var item in reportHelper.GetExecutionReportList(priceDec).Where(o => o.BSType == bsType && o.LeavesQty > 0))
                            {
                                CancelReport(item.ReportID);
                            }
                        }
                    }
                }
                else
                {
                    if (dict_ask_merge_price.ContainsKey(originalPriceDeciaml))
                    {
                        foreach (var priceDec in dict_ask_merge_price[originalPriceDeciaml])
                        {
                            foreach (var item in reportHelper.GetExecutionReportList(priceDec).Where(o => o.BSType == bsType && o.LeavesQty > 0))
                            {
                                CancelReport(item.ReportID);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends one cancel request per report ID with a fixed option string. When TradeAPI is null
        /// the call is skipped silently, and exceptions are only logged, so the caller never learns
        /// whether the cancel was sent.
        /// </summary>
        public void CancelReport(string reportID)
        {
            try
            {                
                TradeAPI?.CancelOrder(reportID, "FlowControl;FitOrderFreq=1");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(sender, e, Puzzle.Predefine.Domains.Services.Order.BSType.Buy);
        }

        private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(sender, e, Puzzle.Predefine.Domains.Services.Order.BSType.Sell);
        }


        #region Report 拖拉事件
        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Records in strRpWinPrice the text price of the last report row the pointer moved over.
        /// </summary>
        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {
            try
            {
                QuoteDataViewModel vm = (QuoteDataViewModel)(sender as Grid).Tag;

                strRpWinPrice = vm.Price;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        #region '價格換算
        /// <summary>
        /// Parses a price text; unparsable input returns long.MinValue as a decimal
        /// (-9223372036854775808), a sentinel callers must test for instead of 0.
        /// </summary>
        private decimal GetRealDecimalPrice(string str)
        {
            decimal tempdec;
            if (decimal.TryParse(str, out tempdec))
            {
                return tempdec;
            }
            return long.MinValue;
        }
        #endregion
        /// <summary>
        /// Loads time-in-force matrices for account, broker and the Symbol member: index 0 fills
        /// dict_orderTypeMatrix and index 1 fills dict_orderTypeMatrix_synthetic. Each result is
        /// uppercased and parsed as TYPE:TIF,TIF;..., e.g. "limit:rod,ioc;market:ioc" becomes LIMIT
        /// -&gt; [ROD, IOC] and MARKET -&gt; [IOC]. Only the LIMIT entry then drives
        /// combobox_TimeInForce.
        /// </summary>
        public void GetOrderTypeMatrix(string account, string brokerid, bool resetTIF = false)
        {
            try
            {
                // Without TradeAPI both matrices keep their previous contents.
                if (TradeAPI == null)
                {
                    return;
                }
                dict_orderTypeMatrix.Clear();

                string dictPriceMatrix_key_value = AccountAPI.GetTimeInForce(brokerid, account, Symbol, 0).ToUpper();
                commonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix brokerid=" + brokerid + " account=" + account + " symbol=" + Symbol + " result=" + dictPriceMatrix_key_value);
                string[] temp = dictPriceMatrix_key_value.Split(';');
                foreach (string t in temp)
                {
                    // Empty segments, such as the one after a trailing ';', are skipped, and a
                    // repeated type keeps its last list. A non-empty segment without ':' throws on
                    // temp2[1]; the outer catch logs it, leaving the matrix partly filled and no
                    // UI update posted.
                    if (t != "")
                    {
                        string[] temp2 = t.Split(':');
                        List<string> temp3 = temp2[1].Split(',').ToList();
                        dict_orderTypeMatrix[temp2[0]] = temp3;
                    }
                }

                // 策略委託
                dict_orderTypeMatrix_synthetic.Clear();
                string dictPriceMatrix_key_value_s = AccountAPI.GetTimeInForce(brokerid, account, Symbol, 1).ToUpper();
                commonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix synthetic=1 brokerid=" + brokerid + " account=" + account + " symbol=" + Symbol + " result=" + dictPriceMatrix_key_value_s);
                string[] temp_s = dictPriceMatrix_key_value_s.Split(';');
                foreach (string t in temp_s)
                {
                    if (t != "")
                    {
                        string[] temp2 = t.Split(':');
                        List<string> temp3 = temp2[1].Split(',').ToList();
                        dict_orderTypeMatrix_synthetic[temp2[0]] = temp3;
                    }
                }


                // Runs later on the UI thread; with resetTIF true the current selection is not
                // remembered, so the picker falls back to index 1.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)delegate ()
                {
                    try
                    {
                        string oldstr = "";
                        if (!resetTIF)
                        {
                            ComboBoxItem oldcbi = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                            if (oldcbi != null)
                            {
                                oldstr = oldcbi.Tag.ToString();
                            }

                        }
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            var matrix = dict_orderTypeMatrix["LIMIT"];

                            foreach (ComboBoxItem cbi in this.combobox_TimeInForce.Items)
                            {
                                // Item 0 and the AutoSlicedROD and IcebergROD items keep their
                                // visibility; every other item is shown only if its tag appears in
                                // the LIMIT list, compared case-sensitively with the uppercased
                                // values.
                                if (
                                    cbi.Tag.ToString() != "AutoSlicedROD"
                                    && cbi.Tag.ToString() != "IcebergROD"
                                    && combobox_TimeInForce.Items.IndexOf(cbi) != 0
                                    )
                                {
                                    if (matrix.Contains(cbi.Tag.ToString()))
                                    {
                                        cbi.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        cbi.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                            // Index 1 is the default; a previous tag that is still visible
                            // replaces it, while a hidden one leaves index 1. Index 0 is never
                            // restored. Without a LIMIT entry none of this runs and the picker
                            // stays as it was.
                            combobox_TimeInForce.SelectedIndex = 1;

                            if (oldstr != "")
                            {
                                foreach (ComboBoxItem cbi in this.combobox_TimeInForce.Items)
                                {
                                    if (oldstr == cbi.Tag.ToString() && combobox_TimeInForce.Items.IndexOf(cbi) > 0)
                                    {
                                        if (cbi.Visibility == Visibility.Visible)
                                        {
                                            combobox_TimeInForce.SelectedItem = cbi;
                                        }
                                        else
                                        {
                                            combobox_TimeInForce.SelectedIndex = 1;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        commonLogs.Error(this, e);
                    }
                });
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Reports are ignored until both symbolInfo and m_tradingAccount are set.
        /// </summary>
        private bool isNotReady => symbolInfo == null || m_tradingAccount == null;
        // Display trade report 。
        private void TradeAPI_OnExecutionReport(Puzzle.Predefine.Domains.Services.Order.ExecutionReport report, string strReportID, bool isLast)
        {
            if (isNotReady)
            {
                return;
            }
            // For a Combined account group a report passes if its BrokerID-Account pair matches
            // any sub-account; otherwise both must equal the trading account's own values.
            if (m_tradingAccount.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Combined)
            {
                List<string> subAccounts = new List<string>();
                foreach(var subAccount in m_tradingAccount.SubAccounts)
                {
                    subAccounts.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
                }
                if (!subAccounts.Contains(report.BrokerID + "-" + report.Account))
                {
                    return;
                }
            }
            else
            {
                if (report.Account != m_tradingAccount.AccountId || report.BrokerID != m_tradingAccount.BrokerId)
                {
                    return;
                }
            }
            // The report symbol may match either the Symbol member or its ConvertFromHOT form.
            string converttedSymbol = ConvertFromHOT(Symbol);
            if (report.Symbol != Symbol && report.Symbol != converttedSymbol)
            {
                return;
            }
            // Accepted reports are queued; the worker is created and started on the first report,
            // and later reports resume the existing instance.
            executionReportQueue.Enqueue(report);
            if (worker_report == null)
            {
                worker_report = new Worker_OnExecutionReportLite(this);
                worker_report.Start();
            }
            else
            {
                worker_report.Resume();
            }
            return;
        }

        private void TradeAPI_OnReportReset()
        {
            // A reset notification from the trade API rebuilds the report view through
            // ReLoadReport.
            ReLoadReport();
        }
    }
}
