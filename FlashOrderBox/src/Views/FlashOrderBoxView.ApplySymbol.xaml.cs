/*
 * Switches this order box to a new instrument. ApplySymbol handles an ordinary symbol and
 * ApplySpread handles a spread. Each sets IsSpread and parks the request in a temp field if the
 * first load has not finished. Otherwise each unsubscribes the previous subscription, optionally
 * resets data, subscribes the new symbol and sends statistics. Work on controls (column
 * visibility, button labels, volume steps, the position-effect default and the settings refresh)
 * is posted to the dispatcher at ContextIdle, so it runs after the synchronous switch, in posting
 * order. ClearDataGrid returns cached quote state to long.MinValue or empty values while keeping
 * the grid rows, and QuoteAPI_OnGreeksData feeds greeks for the subscribed symbol into the
 * summary.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.RightsManagement;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Applies a non-spread symbol. The column layout, the one-time flags and the stored
        /// m_symbolInfoBase are updated even when the view is not yet loaded. The subscription
        /// switch, position effect, volume steps and reports run only after isFirstLoaded is set.
        /// Any exception in the synchronous part is logged and the remaining steps are skipped.
        /// </summary>
        protected override void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            try
            {
                // Marks the view as non-spread before anything else, so reportHelper and later
                // handlers treat incoming data as single-instrument.
                IsSpread = false;
                reportHelper.IsSpread = IsSpread;
                if (mdiWindow != null)
                {
                    mdiWindow.HideSearchMask();
                }

                // Stores the argument as given, before any VirtualSettlementSymbolInfo unwrapping
                // below, so m_symbolInfoBase can still hold the wrapper.
                m_symbolInfoBase = symbolInfoBase;
                if (m_symbolInfoBase != null)
                {
                    // IsTAS is true only for symbols with this exact prefix. ClearDataGrid
                    // recomputes it from m_symbolInfoBase the same way.
                    if (m_symbolInfoBase.Symbol.StartsWith("TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }

                    if (mdiWindow != null)
                    {
                        // The message key carries the host window's hash code, so the request is
                        // tied to this particular window.
                        Func.SendMessage(this, MessageType.RequestData, m_symbolInfoBase, "ChangeSymbol_" + mdiWindow.GetHashCode().ToString());
                    }

                    // Deferred column layout: whether the symbol starts with "TC.O" decides which
                    // grid columns and context-menu entries are offered. Because this is posted
                    // before the isFirstLoaded check, it still runs for a parked symbol. An
                    // exception inside is only logged.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            // Menu Tag values double as column indexes, so a quote menu item with
                            // Tag "7" toggles dataGrid_quote.Columns[7].
                            if (m_symbolInfoBase.Symbol.StartsWith("TC.O"))
                            {
                                // The greeks column (myDataGrid column 5) is shown only if some
                                // greeks selection exists. Otherwise it keeps its current
                                // visibility.
                                if (!string.IsNullOrEmpty(SelectedGreeks))
                                {
                                    //顯示Greeks欄位
                                    myDataGrid.Columns[5].Visibility = Visibility.Visible;
                                    SetPriceBackground();
                                }

                                // Entries tagged 3 to 6 become available again. Their columns are
                                // shown only if the entry is checked, and unchecked ones are left
                                // as they are.
                                foreach (MenuItem menu in contextMenu_position.Items)
                                {
                                    if (menu.Tag.ToString() == "3" || menu.Tag.ToString() == "4" || menu.Tag.ToString() == "5" || menu.Tag.ToString() == "6")
                                    {
                                        menu.Visibility = Visibility.Visible;
                                        if (menu.IsChecked == true)
                                        {
                                            switch (menu.Tag.ToString())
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
                                            }
                                        }
                                    }
                                }
                                StartSetColumnWidthTimer(dataGrid_position);
                                // Quote menu entries 0 and 1 are hidden because those columns are
                                // forced visible below. Every other entry's column follows its
                                // checked state, and a non-numeric Tag makes int.Parse throw into
                                // the catch below.
                                foreach (MenuItem menu in contextMenu_quote.Items)
                                {
                                    menu.Visibility = Visibility.Visible;
                                    if (menu.Tag.ToString() == "0" || menu.Tag.ToString() == "1")
                                    {
                                        menu.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int index = int.Parse(menu.Tag.ToString());
                                        if (menu.IsChecked == true)
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                                // Forced after the loop so these two columns show for options
                                // regardless of any earlier collapse.
                                dataGrid_quote.Columns[0].Visibility = Visibility.Visible;
                                dataGrid_quote.Columns[1].Visibility = Visibility.Visible;
                                StartSetColumnWidthTimer(dataGrid_quote);
                                menuItem_greeks.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                // Non-option branch: the greeks column is collapsed
                                // unconditionally, and SetPriceBackground is called in both
                                // branches after the greeks column changes.
                                myDataGrid.Columns[5].Visibility = Visibility.Collapsed;
                                SetPriceBackground();
                                // Only entries 4 to 6 are hidden here. Entry 3 and column 3 keep
                                // whatever state they already had.
                                foreach (MenuItem menu in contextMenu_position.Items)
                                {
                                    if (menu.Tag.ToString() == "4" || menu.Tag.ToString() == "5" || menu.Tag.ToString() == "6")
                                    {
                                        menu.Visibility = Visibility.Collapsed;
                                    }
                                }
                                // Collapsed directly so columns checked while an option was shown
                                // do not stay visible.
                                dataGrid_position.Columns[4].Visibility = Visibility.Collapsed;
                                dataGrid_position.Columns[5].Visibility = Visibility.Collapsed;
                                dataGrid_position.Columns[6].Visibility = Visibility.Collapsed;
                                StartSetColumnWidthTimer(dataGrid_position);
                                // Tags 4 and 10 are hidden because their columns are forced
                                // visible below. Tags 0, 1, 3, 5 and 11 are hidden because their
                                // columns are forced collapsed. The remaining entries follow their
                                // checked state.
                                foreach (MenuItem menu in contextMenu_quote.Items)
                                {
                                    menu.Visibility = Visibility.Visible;
                                    if (menu.Tag.ToString() == "4" || menu.Tag.ToString() == "10")
                                    {
                                        menu.Visibility = Visibility.Collapsed;
                                    }
                                    else if (menu.Tag.ToString() == "0" || menu.Tag.ToString() == "1" || menu.Tag.ToString() == "3" || menu.Tag.ToString() == "5" || menu.Tag.ToString() == "11")
                                    {
                                        menu.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int index = int.Parse(menu.Tag.ToString());
                                        if (menu.IsChecked == true)
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            dataGrid_quote.Columns[index].Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                                // Overrides the loop result: columns 4 and 10 always show and
                                // columns 0, 1, 3, 5 and 11 never show for non-option symbols.
                                dataGrid_quote.Columns[4].Visibility = Visibility.Visible;
                                dataGrid_quote.Columns[10].Visibility = Visibility.Visible;
                                dataGrid_quote.Columns[0].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[1].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[3].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[5].Visibility = Visibility.Collapsed;
                                dataGrid_quote.Columns[11].Visibility = Visibility.Collapsed;
                                StartSetColumnWidthTimer(dataGrid_quote);
                                menuItem_greeks.Visibility = Visibility.Collapsed;

                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }

                    }));
                }

                // Reset so the first greeks, quote and position callbacks after the switch redo
                // their one-time work. For example, QuoteAPI_OnGreeksData restarts the quote grid
                // width timer once.
                isQuoteSummaryFirstOnGreeksData = true;
                isQuoteSummaryFirstOnQuoteData = true;
                isFirstPositionTrack = true;

                // Before the first load, only the latest symbol is kept in temp_symbolInfoBase. No
                // unsubscribe, subscribe or query happens yet.
                if (!isFirstLoaded)
                {
                    this.temp_symbolInfoBase = symbolInfoBase;
                    return;
                }

                // From here on, the local variable refers to the inner SymbolInfo, so subscription
                // and statistics use the underlying symbol.
                if (symbolInfoBase is VirtualSettlementSymbolInfo virtualSymbol)
                {
                    symbolInfoBase = virtualSymbol.SymbolInfo;
                }

                // Compares the second dot segment of the old and new symbols. "TC.F.A.B" to
                // "TC.O.C.D" gives "F" against "O", so the order quantity resets to 0. "TC.F.A.B"
                // to "TC.F.C.D" keeps it.
                if (!string.IsNullOrEmpty(SubedSymbol))
                {
                    try
                    {
                        string[] arr1 = SubedSymbol.Split('.');
                        string[] arr2 = symbolInfoBase.Symbol.Split('.');

                        if (arr1[1] != arr2[1])
                        {
                            layoutSave.OrderQty = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        // A symbol with fewer than two segments throws on index 1, and that case
                        // also resets the quantity.
                        layoutSave.OrderQty = 0;
                    }
                }

                // isResort is true only when something was subscribed before, meaning this is a
                // switch rather than a first subscription.
                bool isResort = true;
                if (string.IsNullOrEmpty(SubedSymbol))
                {
                    isResort = false;
                }

                // Unsubscribing happens before base.ApplySymbol and before the new subscription,
                // so both symbols are never subscribed at once through this path.
                DoUnSubSymbol(Symbol);

                // The base symbol switch and the group account enable state are refreshed only
                // once the control is loaded. The subscription below runs either way.
                if (isLoaded)
                {
                    base.ApplySymbol(symbolInfoBase);
                    UpdateGroupAccountEnableStatus();
                }

                // Reset choice: with a previous subscription, ResetData2 runs if isResetData is
                // set and ResetData runs otherwise. On a first subscription, ResetData2 runs only
                // if isResetData is set, and otherwise no reset happens.
                if (isResort)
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

                // Reported for every applied symbol, after the new subscription is requested.
                SendStatisticsData(symbolInfoBase.Symbol);

                // Stock symbols ("TC.S.") label the flatten button with the localized sell-all
                // text. Other instruments use the flat text. The Chinese strings are fallbacks
                // when the resource is missing.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    if (symbolInfoBase.Symbol.StartsWith("TC.S."))
                    {
                        btn_flat.Content = Func.GetResource("AllSell", "全卖").ToString();
                    }
                    else
                    {
                        btn_flat.Content = Func.GetResource("Flat", "全平").ToString();
                    }
                    return;
                }));

                ChangeWindowTitle();
                if (symbolInfoBase == null)
                {
                    return;
                }

                //重新發送選取的帳號，如果沒先選帳號或沒選到帳號時，訂閱下一支商品時不會cancel報價
                AcceptTradingAccount(m_tradingAccount);

                //重新讀取成交紀錄
                ReLoadReport();

                //重新讀取庫存
                QueryPosition();

                //重新讀取保證金
                ReLoadMargin();

                // Deferred: the position-effect default and the volume step sizes depend on the
                // new symbol. An exception is logged and skips the rest of this block.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        // On the first symbol there is nothing to compare, so the trade preference
                        // decides directly. A preference of "0" selects index 1 and "1" selects
                        // index 0, and any other value leaves the selection unchanged.
                        if (string.IsNullOrEmpty(old_symbol2))
                        {
                            string pos = Util.GetTradePreferenceSetting(symbolInfoBase.Symbol).POSITION_EFFECT;//1開平,0平開
                            if (pos == "0")
                            {
                                combobox_PositionEffect.SelectedIndex = 1;
                            }
                            else if (pos == "1")
                            {
                                combobox_PositionEffect.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // Builds a key from at most the first four dot segments of each
                            // symbol. "TC.F.A.B.X1" and "TC.F.A.B.X2" both yield "TC.F.A.B", so a
                            // user's manual choice survives when only later segments change.
                            string[] arr1 = old_symbol2.Split('.');
                            string[] arr2 = symbolInfoBase.Symbol.Split('.');
                            string s1 = "";
                            if (arr1.Length > 0)
                            {
                                s1 = s1 + arr1[0];
                            }
                            if (arr1.Length > 1)
                            {
                                s1 = s1 + "." + arr1[1];
                            }
                            if (arr1.Length > 2)
                            {
                                s1 = s1 + "." + arr1[2];
                            }
                            if (arr1.Length > 3)
                            {
                                s1 = s1 + "." + arr1[3];
                            }
                            string s2 = "";
                            if (arr2.Length > 0)
                            {
                                s2 = s2 + arr2[0];
                            }
                            if (arr2.Length > 1)
                            {
                                s2 = s2 + "." + arr2[1];
                            }
                            if (arr2.Length > 2)
                            {
                                s2 = s2 + "." + arr2[2];
                            }
                            if (arr2.Length > 3)
                            {
                                s2 = s2 + "." + arr2[3];
                            }

                            // The preference is reapplied only when the four-segment keys differ,
                            // using the same "0"→1 and "1"→0 mapping as above.
                            if (s1 != s2)
                            {
                                string pos = Util.GetTradePreferenceSetting(symbolInfoBase.Symbol).POSITION_EFFECT;//1開平,0平開
                                if (pos == "0")
                                {
                                    combobox_PositionEffect.SelectedIndex = 1;
                                }
                                else if (pos == "1")
                                {
                                    combobox_PositionEffect.SelectedIndex = 0;
                                }
                            }
                        }

                        // Updated after the comparison so the next switch compares against this
                        // symbol.
                        old_symbol2 = symbolInfoBase.Symbol;

                        // Stock symbols use 100-unit volume steps. The main spinner cannot go
                        // below 100, and the second spinner may be 0.
                        if (symbolInfoBase.Symbol.StartsWith("TC.S."))
                        {
                            intUpDown_addVolume.Increment = 100;
                            intUpDown_addVolume.Minimum = 100;

                            intUpDown_addVolume2.Increment = 100;
                            intUpDown_addVolume2.Minimum = 0;


                            viewModel.ATM_AddVolume = 100;
                            viewModel.ATM_AddVolume2 = 0;

                            // Quick-quantity labels are scaled up by 100 only while below 100
                            // times their nominal size. "5" on btn_5 becomes "500", but "500"
                            // stays, so repeated stock switches do not compound. A non-numeric
                            // label throws, and the catch logs it, leaving later buttons
                            // untouched.
                            int a = 1;
                            a = int.Parse(btn_1.Content.ToString());
                            if (a < 100)
                            {
                                btn_1.Content = (a * 100).ToString();
                            }
                            a = int.Parse(btn_5.Content.ToString());
                            if (a < 500)
                            {
                                btn_5.Content = (a * 100).ToString();
                            }
                            a = int.Parse(btn_10.Content.ToString());
                            if (a < 1000)
                            {
                                btn_10.Content = (a * 100).ToString();
                            }
                            a = int.Parse(btn_20.Content.ToString());
                            if (a < 2000)
                            {
                                btn_20.Content = (a * 100).ToString();
                            }
                            a = int.Parse(btn_50.Content.ToString());
                            if (a < 5000)
                            {
                                btn_50.Content = (a * 100).ToString();
                            }
                            a = int.Parse(btn_100.Content.ToString());
                            if (a < 10000)
                            {
                                btn_100.Content = (a * 100).ToString();
                            }
                        }
                        else
                        {
                            // Non-stock instruments step by single units, with a minimum of 1 for
                            // the main spinner and 0 for the second.
                            intUpDown_addVolume.Increment = 1;
                            intUpDown_addVolume.Minimum = 1;


                            intUpDown_addVolume2.Increment = 1;
                            intUpDown_addVolume2.Minimum = 0;


                            viewModel.ATM_AddVolume = 1;
                            viewModel.ATM_AddVolume2 = 0;

                            // Reverses the stock scaling: a label at or above its threshold is
                            // divided by 100 with integer division, so "500" becomes "5" and "150"
                            // on btn_1 becomes "1". Smaller labels are left as they are.
                            int a = 1;
                            a = int.Parse(btn_1.Content.ToString());
                            if (a >= 100)
                            {
                                btn_1.Content = (a / 100).ToString();
                            }
                            a = int.Parse(btn_5.Content.ToString());
                            if (a >= 500)
                            {
                                btn_5.Content = (a / 100).ToString();
                            }
                            a = int.Parse(btn_10.Content.ToString());
                            if (a >= 1000)
                            {
                                btn_10.Content = (a / 100).ToString();
                            }
                            a = int.Parse(btn_20.Content.ToString());
                            if (a >= 2000)
                            {
                                btn_20.Content = (a / 100).ToString();
                            }
                            a = int.Parse(btn_50.Content.ToString());
                            if (a >= 5000)
                            {
                                btn_50.Content = (a / 100).ToString();
                            }
                            a = int.Parse(btn_100.Content.ToString());
                            if (a >= 10000)
                            {
                                btn_100.Content = (a / 100).ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }

                }));

                // Posted last at the same priority, so the settings refresh runs after the
                // position-effect and volume updates above.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    UpdateSettingItem();
                    return;
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }


        }

        /// <summary>
        /// Applies a spread identified by the given symbol string. The leg used for the title and
        /// strike is SymbolA, which is read here but not assigned. Unlike ApplySymbol, it does not
        /// call base.ApplySymbol or reload reports, positions or margin, and the resubscription is
        /// deferred to the dispatcher.
        /// </summary>
        private void ApplySpread(string symbol)
        {
            IsSpread = true;
            reportHelper.IsSpread = IsSpread;
            if (mdiWindow != null)
            {
                mdiWindow.HideSearchMask();
                // Spreads also close the window mask, while ApplySymbol only hides the search
                // mask.
                mdiWindow.CloseMask();
            }

            m_symbol = symbol;
            // Same parking rule as ApplySymbol: before the first load, only the latest spread
            // symbol is kept in temp_spreadSymbol.
            if (!isFirstLoaded)
            {
                this.temp_spreadSymbol = symbol;
                return;
            }

            // SpreadStrike is taken from SymbolA only when it resolves to an option. If Strike
            // does not parse, TryParse leaves SpreadStrike at 0. For a non-option or unknown leg,
            // SpreadStrike keeps its previous value.
            SymbolInfoBase symbol_info = base.SymbolInfoService.GetSymbolInfo(SymbolA);
            if (symbol_info != null)
            {
                if (symbol_info is OptionSymbolInfo info1)
                {
                    decimal.TryParse(info1.Strike, out SpreadStrike);
                }
            }

            // As in ApplySymbol, isResort marks a switch away from an existing subscription.
            bool isResort = true;
            if (string.IsNullOrEmpty(SubedSymbol))
            {
                isResort = false;
            }

            // Unsubscribes SubedSymbol itself, whereas ApplySymbol unsubscribes via Symbol.
            DoUnSubSymbol(SubedSymbol);
            if (isLoaded)
            {
                UpdateGroupAccountEnableStatus();
            }

            // When switching, ResetData runs before DoSubSymbol inside one posted delegate, so old
            // data is cleared before the new feed starts. A first subscription skips the reset.
            if (isResort)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    ResetData();
                    DoSubSymbol(symbol);
                    return;
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    DoSubSymbol(symbol);
                    return;
                }));
            }

            // Runs synchronously, so it is sent before the deferred subscription above executes.
            SendStatisticsData(symbol);

            // Builds a default title from SymbolA when it has at least five segments and the fifth
            // is at least six characters long. With a fifth segment of "202503", Substring(4) is
            // "03", which parses to 3 and becomes "3月". The title is then the synthetic-futures
            // label, segment 4, "3月" and SpreadStrike.
            string[] arr = SymbolA.Split('.');
            string value = "";
            if (arr.Length > 4)
            {
                if (arr[4].Length >= 6)
                {
                    string mm = int.Parse(arr[4].Substring(4)).ToString() + "月";
                    value = Func.GetResource("FastOrderBox.SyntheticFutures", "合成期货").ToString() + " " + arr[3] + " " + mm + " " + SpreadStrike;
                }
            }

            // A non-empty SpreadName replaces the generated title entirely.
            if (!string.IsNullOrEmpty(SpreadName))
            {
                value = SpreadName;
            }

            ChangeWindowTitle(value);
            // The title is set even for an empty symbol, but the account resend, settings refresh
            // and spread notification are skipped in that case.
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            //重新發送選取的帳號，如果沒先選帳號或沒選到帳號時，訂閱下一支商品時不會cancel報價
            AcceptTradingAccount(m_tradingAccount);

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                UpdateSettingItem();
                return;
            }));

            // Tells other components which spread this view now shows, identified by SpreadGuid.
            SendSelectedSpreadMessageToSpreadSelector();

        }

        /// <summary>
        /// Broadcasts the current SpreadGuid, but only while the view is in spread mode. The
        /// message is published to the event platform and sent through the host window, each only
        /// if present, at ContextIdle so it follows the deferred subscription posted earlier.
        /// </summary>
        private void SendSelectedSpreadMessageToSpreadSelector()
        {
            if (!IsSpread)
            {
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                SpreadApplyEventPlatformArgs args = new SpreadApplyEventPlatformArgs(this, channel)
                {
                    SpreadGuid = this.SpreadGuid
                };

                if (eventPlatform != null)
                {
                    eventPlatform.Publish(args);
                }

                if (mdiWindow != null)
                {
                    mdiWindow.SendMessage(args);
                }
            }));
        }

        /// <summary>
        /// Returns all cached quote state to its empty form: prices become long.MinValue, volumes
        /// and maxima become 0, and texts become empty. Grid rows are kept and blanked field by
        /// field, so the row count and bindings stay intact. Exceptions are logged.
        /// </summary>
        private void ClearDataGrid()
        {
            try
            {
                // IsTAS defaults to false and stays false when no symbol info is stored.
                IsTAS = false;
                if (m_symbolInfoBase != null)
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

                // The per-price volume maps and their maxima are cleared together, so later
                // maximum comparisons start from zero.
                max_vol = 0;
                max_bidVol = 0;
                max_askVol = 0;
                dictPriceVol.Clear();
                dictPriceVolBid.Clear();
                dictPriceVolAsk.Clear();
                saveQuoteData.Clear();

                // long.MinValue serves as the "no price yet" value for these fields and for the
                // prices reset below.
                openingPrice =
                highPrice =
                lowPrice =
                yClosedPrice =
                referencePrice = long.MinValue;

                // Each row is reset in place. Order highlight colors return to 42, OCO highlights
                // and center-line color to 0, and the buy/sell bar widths to zero.
                if (QuoteDataGridItemsSource != null)
                {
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

                        QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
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

                // Set to true so the next quote and price setting are handled as the first ones
                // for the new data.
                isFirstQuote = true;
                isFirstSetPrice = true;

                bestAsk = bestBid = tradingPrice = 
                    midPrice= simPrice=highPrice = lowPrice = centerLinePrice = last_centerLinePrice = long.MinValue;
                tradeVolume = 0;
                m_PriceVolMax = m_PricebyVolMax = m_MarketMax = 0;
                m_tradeVolume = 0;
                // Reset to a fixed constant together with the other per-session values.
                yesterdayDate = new DateTime(2000, 1, 1);
                nCenterPrice = long.MinValue;
                m_bidQuantity = 0;
                m_askQuantity = 0;
                m_flagOfBuySell = 0;
                tradingQuantity = 0;

                // Cleared greek texts stay empty until QuoteAPI_OnGreeksData fills them again.
                iv = "";
                biv = "";
                siv = "";
                miv = "";
                delta = "";
                gamma = "";
                theta = "";
                vega = "";
                rho = "";

                QuoteSummary.ClearData();

                // The header text returns to the localized "price" label, with the Chinese text as
                // fallback.
                viewModel.UpdateTime = Func.GetResource("FlashOrderBox.Price", "价格").ToString();

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Greeks callback. The filter uses greeks.Symbol, not the symbol argument, so updates for
        /// anything other than the current subscription are dropped. Accepted values go to
        /// QuoteSummary and the greek fields that ClearDataGrid empties, and UpdateGreeks pushes
        /// them on.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData greeks)
        {
            
            if (greeks.Symbol != SubedSymbol)
            {
                return;
            }

            QuoteSummary.Delta = greeks.DeltaString;
            QuoteSummary.lDelta = greeks.Delta;
            QuoteSummary.IV = greeks.ImpVolString;
            QuoteSummary.IVChange = greeks.ImpVolChangeString;
            QuoteSummary.Theory = greeks.TheoryString;
            iv = greeks.CPIVString;
            biv = greeks.BIVString;
            siv = greeks.SIVString;
            miv = greeks.MIVString;
            delta = greeks.DeltaString;
            gamma = greeks.GammaString;
            theta = greeks.ThetaString;
            vega = greeks.VegaString;
            rho = greeks.RhoString;

            UpdateGreeks();

            // isQuoteSummaryFirstOnGreeksData is set to true by ApplySymbol, so only the first
            // matching greeks update after a symbol switch restarts the quote column width timer.
            if (isQuoteSummaryFirstOnGreeksData)
            {
                isQuoteSummaryFirstOnGreeksData = false;
                StartSetColumnWidthTimer(dataGrid_quote);
            }
        }
    }
}
