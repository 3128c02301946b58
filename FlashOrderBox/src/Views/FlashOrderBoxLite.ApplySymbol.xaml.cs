/*
 * Switches the order box to a newly chosen instrument and clears or refreshes whatever depends on
 * it. ApplySymbol records the symbol and tells the trade page about the change. Once the view has
 * loaded, it also unsubscribes the old symbol, resets data, subscribes the new one and reloads
 * account, report, position and margin data. Work that touches controls is queued on the
 * Dispatcher at ContextIdle, so it runs after the synchronous part and in the order it was queued:
 * column visibility, the flat button caption, the position effect default, quick-add button sizes
 * and settings. ClearDataGrid blanks the price ladder rows and cached quote state, and
 * QuoteAPI_OnGreeksData fills option greeks for the subscribed symbol only.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Prism.Events;
using Puzzle;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Keyboard = System.Windows.Input.Keyboard;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        /// <summary>
        /// Every call records the symbol and queues the column layout. If the view has not finished
        /// its first load, the method then parks the symbol in temp_symbolInfoBase and returns
        /// before any subscription or reload. Exceptions in the synchronous part are logged and
        /// swallowed, so a failure midway leaves the later steps undone.
        /// </summary>
        protected override void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            try
            {
                if (mdiWindow != null)
                    mdiWindow.HideSearchMask();
                // The field is set before the first-load check. The queued column update below
                // reads this field rather than the parameter, so it sees whichever symbol is
                // current when it actually runs.
                m_symbolInfoBase = symbolInfoBase;
				if(m_symbolInfoBase != null)
				{
                    // IsTAS changes here only when a symbol is given; a null symbol leaves its
                    // previous value, whereas ClearDataGrid first resets it to false.
                    if (m_symbolInfoBase.Symbol.StartsWith("TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }
                    if (mdiWindow != null)
                        I4Framework.Func.SendMessage(this, MessageType.TradePage, m_symbolInfoBase, "ChangeSymbol_" + mdiWindow.GetHashCode().ToString());
                    // Deferred to ContextIdle so it runs after pending UI-thread work. Because the
                    // delegate runs later, an exception inside is logged by its own catch and
                    // never reaches the outer one.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            // Symbols starting with TC.O get one column layout and every other
                            // symbol gets the other. The two branches differ in which menu tags
                            // are offered and which quote columns are forced on or off.
                            if (m_symbolInfoBase.Symbol.StartsWith("TC.O"))
                            {
                                foreach (MenuItem item in contextMenu_position.Items)
                                {
                                    // These four menu tags, compared as strings, equal the
                                    // position grid column index they control. Checked items get
                                    // their column shown; for unchecked items the column is not
                                    // touched here.
                                    if (item.Tag.ToString() == "3" || item.Tag.ToString() == "4" || item.Tag.ToString() == "5" || item.Tag.ToString() == "6")
                                    {
                                        item.Visibility = Visibility.Visible;
                                        if (item.IsChecked)
                                        {
                                            switch (item.Tag.ToString())
                                            {
                                                case "3":
                                                    dataGrid_position.Columns[3].Visibility = Visibility.Visible;
                                                    break;
                                                case "4":
                                                    dataGrid_position.Columns[4].Visibility = Visibility.Visible;
                                                    break;
                                                case "5":
                                                    dataGrid_position.Columns[5].Visibility = Visibility.Visible;
                                                    break;
                                                case "6":
                                                    dataGrid_position.Columns[6].Visibility = Visibility.Visible;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                                StartSetColumnWidthTimer(dataGrid_position);

                                foreach (MenuItem item in contextMenu_quote.Items)
                                {
                                    item.Visibility = Visibility.Visible;
                                    // Tags 0 and 1 are removed from the menu because columns 0 and
                                    // 1 are forced visible after the loop, so the user cannot turn
                                    // them off for these symbols.
                                    if (item.Tag.ToString() == "0" || item.Tag.ToString() == "1")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        // Every other tag is parsed as a quote column index. A tag
                                        // that is not a number throws FormatException, which
                                        // aborts the rest of this queued update and is logged.
                                        int index = int.Parse(item.Tag.ToString());
                                        if (item.IsChecked)
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Collapsed;
                                        }
                                        
                                    }
                                }

                                // Set after the loop, so these two columns end up visible whatever
                                // their menu items' checked state.
                                dataGrid_quote.Columns[0].Visibility = Visibility.Visible;
                                dataGrid_quote.Columns[1].Visibility = Visibility.Visible;
                                StartSetColumnWidthTimer(dataGrid_quote);
                            }
                            else
                            {
								// For non-TC.O symbols, position columns 4 to 6 are hidden
								// together with their menu items so they cannot be switched back
								// on. Column 3 and its menu item keep their state.
								myDataGrid.Columns[5].Visibility = Visibility.Collapsed;
                                SetPriceBackground();
                                foreach (MenuItem item in contextMenu_position.Items)
                                {
                                    if (item.Tag.ToString() == "4" || item.Tag.ToString() == "5" || item.Tag.ToString() == "6")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                }
                                dataGrid_position.Columns[4].Visibility = Visibility.Collapsed;
                                dataGrid_position.Columns[5].Visibility = Visibility.Collapsed;
                                dataGrid_position.Columns[6].Visibility = Visibility.Collapsed;
                                StartSetColumnWidthTimer(dataGrid_position);


                                foreach (MenuItem item in contextMenu_quote.Items)
                                {
                                    item.Visibility = Visibility.Visible;
                                    // Tags 4 and 10 leave the menu because their columns are
                                    // forced visible below, and 0, 1, 3, 5 and 11 because their
                                    // columns are forced off. Only the remaining tags follow their
                                    // checked state.
                                    if (item.Tag.ToString() == "4" || item.Tag.ToString() == "10")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                    else if (item.Tag.ToString() == "0" || item.Tag.ToString() == "1" || item.Tag.ToString() == "3" || item.Tag.ToString() == "5" || item.Tag.ToString() == "11")
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int index = int.Parse(item.Tag.ToString());
                                        if (item.IsChecked)
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }

                                // The loop no longer touches these tags, so without this forcing a
                                // quote column 3 shown for a TC.O symbol would stay visible after
                                // switching.
                                dataGrid_quote.Columns[4].Visibility = Visibility.Visible;
                                dataGrid_quote.Columns[10].Visibility = Visibility.Visible;
                                dataGrid_quote.Columns[0].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[1].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[3].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[5].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[11].Visibility = Visibility.Collapsed;

                                StartSetColumnWidthTimer(dataGrid_quote);
                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }

                    }));
                }
                // These flags are rearmed on every call, so the first greeks, quote and position
                // data for the new symbol each get their one-time handling again.
                // QuoteAPI_OnGreeksData uses the greeks flag to refresh column widths once.
                isQuoteSummaryFirstOnGreeksData = true;
                isQuoteSummaryFirstOnQuoteData = true;
                isFirstPositionTrack = true;
                // Before the first load, unsubscribe, reset, subscribe and all reloads are skipped
                // on this call.
                if (!isFirstLoaded)
                {
                    temp_symbolInfoBase = symbolInfoBase;
                    return;
                }

                // A VirtualSettlementSymbolInfo is unwrapped, so everything below works on the
                // inner symbol while m_symbolInfoBase keeps the wrapper.
                if (symbolInfoBase is VirtualSettlementSymbolInfo vsymbol)
                {
                    symbolInfoBase = vsymbol.SymbolInfo;
                }
                // The order quantity is cleared when the second dot segment differs between the
                // subscribed and the new symbol. For example, A.F.X to A.O.Y compares F with O and
                // resets the quantity, while A.F.X to A.F.Y keeps it.
                if (!string.IsNullOrEmpty(SubedSymbol))
                {
                    try
                    {
                        string[] ss = SubedSymbol.Split('.');
                        string[] ss2 = symbolInfoBase.Symbol.Split('.');
                        if (ss[1] != ss2[1])
                        {
                            layoutSave.OrderQty = 0;
                        }
                    }
                    catch
                    {
                        // Any failure also clears the quantity, for example a symbol without a
                        // dot, which has no second segment to compare.
                        layoutSave.OrderQty = 0;
                    }

                }


                // isChange is false only when no symbol is subscribed yet.
                bool isChange = true;
                if (String.IsNullOrEmpty(SubedSymbol)) isChange = false;

                //這個動作主要是要reset, 之前的symbol
                DoUnSubSymbol(Symbol);

                // The base class call and the group account update need isLoaded; the unsubscribe
                // and subscribe steps around them run either way.
                if (isLoaded)
                {
                    base.ApplySymbol(symbolInfoBase);
                    UpdateGroupAccountEnableStatus();
                }

                // With a previous subscription, data is always reset, by ResetData2 or ResetData
                // depending on isResetData. Without one, only ResetData2 runs, and only if
                // isResetData is set. Both paths then subscribe the new symbol.
                if (isChange)
                {
                    if (isResetData)
                    {
                        ResetData2();
                    }
                    else
                    {
                        ResetData();
                    }
                    DoSubSymbol(symbolInfoBase.Symbol);
                }
                else
                {
                    if (isResetData)
                    {
                        ResetData2();
                    }

                    DoSubSymbol(symbolInfoBase.Symbol);
                }

                SendStatisticsData(symbolInfoBase.Symbol);

                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    if (symbolInfoBase.Symbol.StartsWith("TC.S."))
                    {
                        btn_flat.Content = I4Framework.Func.GetResource("AllSell", "全卖").ToString();
                    }
                    else
                    {
                        btn_flat.Content = I4Framework.Func.GetResource("Flat", "全平").ToString();
                    }

                }));

                ChangeWindowTitle(null);
                // A null symbol stops here, after the window title has been updated and before the
                // account and data reloads.
                if (symbolInfoBase == null)
                    return;

                AcceptTradingAccount(m_tradingAccount);
                ReLoadReport();
                QueryPosition();
                ReLoadMargin();
                // Queued after the flat button update at the same priority, so it runs after that
                // update. old_symbol2 is read and written only inside this delegate, on the UI
                // thread.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        // With no earlier symbol, the stored position effect preference is always
                        // applied.
                        if (string.IsNullOrEmpty(old_symbol2))
                        {
                            string positionEffect = TCoreAPI.Util.GetTradePreferenceSetting(symbolInfoBase.Symbol).POSITION_EFFECT;
                            // The preference maps inversely onto the combo box: 0 selects index 1
                            // and 1 selects index 0. Any other value leaves the selection as it
                            // is.
                            if (positionEffect == "0")
                            {
                                combobox_PositionEffect.SelectedIndex = 1;
                            }
                            else if (positionEffect == "1")
                            {
                                combobox_PositionEffect.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // The first four dot segments of the old and new symbols are rebuilt
                            // and compared, so the user's position effect choice survives only
                            // when later segments change. For example, A.B.C.D.1 to A.B.C.D.2
                            // gives equal keys A.B.C.D and keeps the choice, while A.B.C.E.1
                            // reapplies the preference.
                            string[] os = old_symbol2.Split('.');
                            string[] ss = symbolInfoBase.Symbol.Split('.');
                            string s1 = "";
                            if (os.Length > 0)
                            {
                                s1 += os[0];
                            }
                            if (os.Length > 1)
                            {
                                s1 += "." + os[1];
                            }
                            if (os.Length > 2)
                            {
                                s1 += "." + os[2];
                            }
                            if (os.Length > 3)
                            {
                                s1 += "." + os[3];
                            }
                            string s2 = "";
                            if (ss.Length > 0)
                            {
                                s2 += ss[0];
                            }
                            if (ss.Length > 1)
                            {
                                s2 += "." + ss[1];
                            }
                            if (ss.Length > 2)
                            {
                                s2 += "." + ss[2];
                            }
                            if (ss.Length > 3)
                            {
                                s2 += "." + ss[3];
                            }
                            if (s1 != s2)
                            {
                                string positionEffect = TCoreAPI.Util.GetTradePreferenceSetting(symbolInfoBase.Symbol).POSITION_EFFECT;
                                if (positionEffect == "0")
                                {
                                    combobox_PositionEffect.SelectedIndex = 1;
                                }
                                else if (positionEffect == "1")
                                {
                                    combobox_PositionEffect.SelectedIndex = 0;
                                }
                            }
                        }
                        

                        // Stored after the comparison so the next call compares against this
                        // symbol.
                        old_symbol2 = symbolInfoBase.Symbol;


                        // TC.S. symbols scale the quick-add buttons up a hundredfold and other
                        // symbols scale them back down. Each threshold is the button's base size
                        // times 100, which stops a button from being scaled twice. For example,
                        // btn_5 showing 5 becomes 500 here, stays 500 on another TC.S. symbol, and
                        // returns to 5 for any other symbol.
                        if (symbolInfoBase.Symbol.StartsWith("TC.S."))
                        {
                            viewModel.ATM_AddVolume = 100;
                            viewModel.ATM_AddVolume2 = 0;
                            int addVolume = 1;
                            // Button text must parse as an integer; otherwise FormatException
                            // skips the remaining buttons and is logged below.
                            addVolume = int.Parse(btn_1.Content.ToString());
                            if (addVolume < 100)
                            {
                                btn_1.Content = (addVolume * 100).ToString();
                            }
                            addVolume = int.Parse(btn_5.Content.ToString());
                            if (addVolume < 500)
                            {
                                btn_5.Content = (addVolume * 100).ToString();
                            }
                            addVolume = int.Parse(btn_10.Content.ToString());
                            if (addVolume < 1000)
                            {
                                btn_10.Content = (addVolume * 100).ToString();
                            }
                            addVolume = int.Parse(btn_20.Content.ToString());
                            if (addVolume < 2000)
                            {
                                btn_20.Content = (addVolume * 100).ToString();
                            }
                            addVolume = int.Parse(btn_50.Content.ToString());
                            if (addVolume < 5000)
                            {
                                btn_50.Content = (addVolume * 100).ToString();
                            }
                            addVolume = int.Parse(btn_100.Content.ToString());
                            if (addVolume < 10000)
                            {
                                btn_100.Content = (addVolume * 100).ToString();
                            }
                        }
                        else
                        {
                            viewModel.ATM_AddVolume = 1;
                            viewModel.ATM_AddVolume2 = 0;
                            int addVolume = 1;
                            addVolume = int.Parse(btn_1.Content.ToString());
                            // Integer division drops remainders, so a btn_1 showing 150 becomes 1.
                            if (addVolume >= 100)
                            {
                                btn_1.Content = (addVolume / 100).ToString();
                            }
                            addVolume = int.Parse(btn_5.Content.ToString());
                            if (addVolume >= 500)
                            {
                                btn_5.Content = (addVolume / 100).ToString();
                            }
                            addVolume = int.Parse(btn_10.Content.ToString());
                            if (addVolume >= 1000)
                            {
                                btn_10.Content = (addVolume / 100).ToString();
                            }
                            addVolume = int.Parse(btn_20.Content.ToString());
                            if (addVolume >= 2000)
                            {
                                btn_20.Content = (addVolume / 100).ToString();
                            }
                            addVolume = int.Parse(btn_50.Content.ToString());
                            if (addVolume >= 5000)
                            {
                                btn_50.Content = (addVolume / 100).ToString();
                            }
                            addVolume = int.Parse(btn_100.Content.ToString());
                            if (addVolume >= 10000)
                            {
                                btn_100.Content = (addVolume / 100).ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }));
                // Queued last, so UpdateSettingItem runs after all other ContextIdle work this
                // call posted.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    UpdateSettingItem();
                }));


            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }

        }

        /// <summary>
        /// Resets cached quote and price state and blanks each existing row of
        /// QuoteDataGridItemsSource. Errors are logged and swallowed, so a failure partway leaves
        /// the remaining fields uncleared.
        /// </summary>
        private void ClearDataGrid()
        {
            try
            {
                // IsTAS falls back to false when no symbol is held; otherwise it follows the same
                // prefix rule as ApplySymbol.
                IsTAS = false;
				if(m_symbolInfoBase != null)
				{
                    if (m_symbolInfoBase.Symbol.StartsWith("TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }
                }
                dictPriceVol.Clear();
                dictPriceVolBid.Clear();
                dictPriceVolAsk.Clear();
                saveQuoteData.Clear();
                // Price fields are reset to long.MinValue, the same value each row's PriceLong
                // receives below, while volumes and quantities go to 0.
                openingPrice = long.MinValue;
                highPrice = long.MinValue;
                lowPrice = long.MinValue;
                yClosedPrice = long.MinValue;
                referencePrice = long.MinValue;
                if (QuoteDataGridItemsSource != null)
                {
                    // Rows are cleared field by field rather than removed, so the collection keeps
                    // the same items and count.
                    for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                    {
                        QuoteDataGridItemsSource[i].PriceNote1 = "";
                        QuoteDataGridItemsSource[i].PriceNote2 = "";
                        QuoteDataGridItemsSource[i].Price = "";
                        QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                        QuoteDataGridItemsSource[i].PricebyVol = "";
                        QuoteDataGridItemsSource[i].PriceVolBid = "";
                        QuoteDataGridItemsSource[i].PriceVolAsk = "";
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].Ask = "";
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].Sell = "";
                        QuoteDataGridItemsSource[i].TradeQuantityString = "";
                        QuoteDataGridItemsSource[i].ReportBuyWidth = new System.Windows.GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new System.Windows.GridLength(0);
                        QuoteDataGridItemsSource[i].Color_CenterLine = 0;
                        QuoteDataGridItemsSource[i].BuyWork = "";
                        QuoteDataGridItemsSource[i].BuyWork2 = "";
                        QuoteDataGridItemsSource[i].BuyMatch = "";
                        QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        QuoteDataGridItemsSource[i].Alert = "";
                        QuoteDataGridItemsSource[i].TradeQuantity = 0;
                        QuoteDataGridItemsSource[i].FlagOfBuySell = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBack = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = 42;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                        QuoteDataGridItemsSource[i].TradeVolume = "";
                        QuoteDataGridItemsSource[i].Vol = 0;
                        QuoteDataGridItemsSource[i].UpVol = 0;
                        QuoteDataGridItemsSource[i].DnVol = 0;
                        QuoteDataGridItemsSource[i].MaxVol = 0;
                        QuoteDataGridItemsSource[i].MaxUpVol = 0;
                        QuoteDataGridItemsSource[i].MaxDnVol = 0;
                    }
                }
                
                isFirstQuote = true;
                isFirstSetPrice = true;
                bestAsk = long.MinValue;
                bestBid = long.MinValue;
                tradingPrice = long.MinValue;
                midPrice = long.MinValue;
                simPrice = long.MinValue;
                highPrice = long.MinValue;
                lowPrice = long.MinValue;
                centerLinePrice = long.MinValue;
                last_centerLinePrice = long.MinValue;
                tradeVolume = 0;
                m_PriceVolMax = 0;
                m_PricebyVolMax = 0;
                m_MarketMax = 0;
                m_tradeVolume = 0;
                yesterdayDate = new DateTime(2000, 1, 1);
                nCenterPrice = long.MinValue;
                m_bidQuantity = 0;
                m_askQuantity = 0;
                m_flagOfBuySell = 0;
                tradingQuantity = 0;
                // The greek text fields are emptied here and refilled by QuoteAPI_OnGreeksData
                // when matching greeks arrive.
                iv = "";
                biv = "";
                siv = "";
                miv = "";
                delta = "";
                gamma = "";
                theta = "";
                vega = "";
                rho = "";
                // Clearing QuoteSummary as well stops its delta and IV from the previous symbol
                // from lingering until new greeks arrive.
                QuoteSummary.ClearData();
                viewModel.UpdateTime = I4Framework.Func.GetResource("FlashOrderBox.Price", "价格").ToString();

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

        }

        /// <summary>
        /// Keeps only greeks whose own Symbol equals SubedSymbol and does not consult the symbol
        /// parameter. Each match overwrites the summary fields and the cached greek strings.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData greeks)
        {
            if (greeks.Symbol != SubedSymbol)
                return;

            QuoteSummary.Delta = greeks.DeltaString;
            QuoteSummary.lDelta = greeks.Delta;
            QuoteSummary.IV = greeks.ImpVolString;
            QuoteSummary.IVChange = greeks.ImpVolChangeString;
            QuoteSummary.Theory = greeks.TheoryString;

            // iv takes the CPIV string, whereas the summary's IV above comes from the separate
            // ImpVol field.
            iv = greeks.CPIVString;
            biv = greeks.BIVString;
            siv = greeks.SIVString;
            miv = greeks.MIVString;
            delta = greeks.DeltaString;
            gamma = greeks.GammaString;
            theta = greeks.ThetaString;
            vega = greeks.VegaString;
            rho = greeks.RhoString;

            // ApplySymbol sets this flag, so only the first greeks after each symbol change
            // trigger a quote column width refresh; later ones just update values.
            if (isQuoteSummaryFirstOnGreeksData)
            {
                isQuoteSummaryFirstOnGreeksData = false;
                StartSetColumnWidthTimer(dataGrid_quote);
            }
        }
    }
}
