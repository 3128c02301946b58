/*
 * Receives market data, trade reports and platform messages for the order box widget, and turns
 * them into view-model, dictionary and window updates. Price-list callbacks fill three price-keyed
 * volume dictionaries and then redraw or clear the price list. Spread reports and positions are
 * kept only in spread mode and only for SpreadSymbol, with an optional exact match on all five
 * broker/account legs. Position-track callbacks copy Greeks for the current symbol and trading
 * account. Platform messages addressed to this widget's channel open tabs or child windows, apply
 * symbols or spreads, switch the trading account and toggle symbol sync; UnSubscriptionEvent
 * detaches the market, trade and order-service handlers.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using TCoreAPI;
using Position = Puzzle.Predefine.Domains.Services.Order.Position;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Detaches the handlers from QuoteAPI, SymbolInfoService, TradeAPI and the module's
        /// OrderService. The removals run in order inside a single try, so if one throws, the
        /// handlers after it stay attached and the exception is only logged.
        /// </summary>
        private void UnSubscriptionEvent()
        {
            try
            {
                QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
                QuoteAPI.OnGreeksData -= QuoteAPI_OnGreeksData;
                SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
                QuoteAPI.OnPriceListData -= QuoteAPI_OnPriceListData;
                TradeAPI.OnQueryExecutionReport -= TradeAPI_OnQueryExecutionReport;
                TradeAPI.OnQuerySpreadReport -= TradeAPI_OnQuerySpreadReport;
                TradeAPI.OnReportReset -= TradeAPI_OnReportReset;
                TradeAPI.OnExecutionReport -= TradeAPI_OnExecutionReport;
                TradeAPI.OnSpreadPosition -= TradeAPI_OnSpreadPosition;
                TradeAPI.OnSpreadReport -= TradeAPI_OnSpreadReport;
                TradeAPI.OnSpreadReportReset -= TradeAPI_OnSpreadReportReset;
                TradeAPI.OnPosition -= TradeAPI_OnPosition;
                TradeAPI.OnPositionRemove -= TradeAPI_OnPositionRemove;
                TradeAPI.OnGrpAcctPosition -= TradeAPI_OnGrpAcctPosition;
                TradeAPI.OnGrpAcctPositionRemove -= TradeAPI_OnGrpAcctPositionRemove;
                TradeAPI.OnBalanceMargin -= TradeAPI_OnBalanceMargin;
                FlashOrderBoxModule.OrderService.OnPosition -= OnPositionTrack;
                FlashOrderBoxModule.OrderService.OnGrpAcctPosition -= OnGrpAcctPositionTrack;
                TradeAPI.OnAccountUpdate -= OnAccountUpdate;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #region 订阅行情

        /// <summary>
        /// Keeps dictPriceVol (total), dictPriceVolBid (UpQuantity) and dictPriceVolAsk
        /// (DnQuantity) keyed by the display-formatted price. Events for any symbol other than
        /// SubedSymbol are ignored. If any of the three dictionaries is empty, all count entries
        /// are read by index; otherwise only the last entry is merged. Example: count=3 with the
        /// ask dictionary empty reads indexes 0, 1 and 2, and an entry with Quantity 5, UpQuantity
        /// 0 and DnQuantity 5 lands only in the total and ask dictionaries.
        /// </summary>
        private void QuoteAPI_OnPriceListData(string symbol, int startTime, int endTime, int count)
        {
            if (symbol != SubedSymbol)
                return;
            // A zero count empties all three dictionaries; the read loop then runs no times and
            // the method ends in ClearPriceListData.
            if (count == 0)
            {
                dictPriceVol.Clear();
                dictPriceVolBid.Clear();
                dictPriceVolAsk.Clear();
            }
            // One empty dictionary is enough to take the full-read path. If a side never gets
            // volume, every event re-reads the whole list. Existing keys are not cleared first,
            // only overwritten.
            if (dictPriceVol.Count == 0 || dictPriceVolBid.Count == 0 || dictPriceVolAsk.Count == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var ld = QuoteAPI.GetPriceListData(symbol, startTime, endTime, 0, i);
                    if (ld != null)
                    {
                        // Prices that format to the same display string share one key, so a later
                        // entry replaces an earlier one.
                        string key = Util.ConvertToDisplay2(symbol, ld.Price);
                        // Only positive quantities are stored, so a zero or negative value leaves
                        // any earlier value for that price in place.
                        if (ld.Quantity > 0)
                            dictPriceVol[key] = ld.Quantity;
                        if (ld.UpQuantity > 0)
                            dictPriceVolBid[key] = ld.UpQuantity;
                        if (ld.DnQuantity > 0)
                            dictPriceVolAsk[key] = ld.DnQuantity;
                    }
                }
            }
            else
            {
                // Incremental path: only the latest record is merged, and its quantity replaces
                // the stored value for that price rather than being added to it.
                PriceListData ld = QuoteAPI.GetPriceListLastData(symbol, startTime, endTime);
                if (ld != null)
                {
                    string key = Util.ConvertToDisplay2(symbol, ld.Price);
                    if (ld.Quantity > 0)
                    {
                        if (!dictPriceVol.ContainsKey(key))
                            dictPriceVol[key] = 0;
                        dictPriceVol[key] = ld.Quantity;
                    }
                    if (ld.UpQuantity > 0)
                    {
                        if (!dictPriceVolBid.ContainsKey(key))
                            dictPriceVolBid[key] = 0;
                        dictPriceVolBid[key] = ld.UpQuantity;
                    }
                    if (ld.DnQuantity > 0)
                    {
                        if (!dictPriceVolAsk.ContainsKey(key))
                            dictPriceVolAsk[key] = 0;
                        dictPriceVolAsk[key] = ld.DnQuantity;
                    }
                }
            }
            // The list is redrawn while any dictionary has an entry and is cleared only when all
            // three are empty.
            if (dictPriceVol.Count > 0 || dictPriceVolBid.Count > 0 || dictPriceVolAsk.Count > 0)
            {
                UpdatePriceListData(Symbol);
            }
            else
            {
                ClearPriceListData();
            }
        }
        #endregion
        #region 接受返回
        /// <summary>
        /// Reply to a spread report query. It acts only in spread mode and for SpreadSymbol. When
        /// FilterPositionReportByAccount is on, all ten broker and account fields must match. A
        /// kept report goes to HandlerReport before the bid/ask grid and cancel button are
        /// refreshed. There is no try/catch here, so an exception reaches the TradeAPI caller.
        /// </summary>
        private void TradeAPI_OnQuerySpreadReport(SpreadReport report, string txID, bool isLast)
        {
            if (!IsSpread) return;

            if (report.Symbol == SpreadSymbol)
            {
                if (viewModel.FilterPositionReportByAccount)
                {
                    // Exact match on every leg: a report for the same spread booked under a
                    // different account on any one leg is dropped.
                    if (BrokerIDA == report.BrokerIDA && BrokerIDB == report.BrokerIDB && BrokerIDC == report.BrokerIDC && BrokerIDD == report.BrokerIDD && BrokerIDE == report.BrokerIDE &&
                        AccountA == report.AccountA && AccountB == report.AccountB && AccountC == report.AccountC && AccountD == report.AccountD && AccountE == report.AccountE)
                    {
                        HandlerReport(report);

                        UpdateBidAskGrid();
                        UpdateCancelButton();
                    }
                }
                else
                {
                    HandlerReport(report);

                    UpdateBidAskGrid();
                    UpdateCancelButton();
                }
            }
        }

        /// <summary>
        /// Live spread report. It is filtered the same way as the query reply, but errors are
        /// caught and logged.
        /// </summary>
        private void TradeAPI_OnSpreadReport(SpreadReport report, string txID, bool isLast)
        {
            try
            {
                // Logged before the IsSpread check, so reports are traced even when the widget is
                // not in spread mode.
                commonLogs.Debug(this, $"[TradeAPI_OnSpreadReport] Symbol=" + report.Symbol + " ExecType=" + report.ExecType + " ExecCopies=" + report.ExecCopies);
                if (!IsSpread) return;

                if (report.Symbol == SpreadSymbol)
                {
                    if (viewModel.FilterPositionReportByAccount)
                    {
                        if (BrokerIDA == report.BrokerIDA && BrokerIDB == report.BrokerIDB && BrokerIDC == report.BrokerIDC && BrokerIDD == report.BrokerIDD && BrokerIDE == report.BrokerIDE &&
                            AccountA == report.AccountA && AccountB == report.AccountB && AccountC == report.AccountC && AccountD == report.AccountD && AccountE == report.AccountE)
                        {
                            HandlerReport(report);
                            UpdateBidAskGrid();
                            UpdateCancelButton();
                        }
                    }
                    else
                    {
                        HandlerReport(report);
                        UpdateBidAskGrid();
                        UpdateCancelButton();
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Spread position totals are copied without any account filter into the all-account
        /// fields: net quantity, summed long and short quantities, and the floating profit string.
        /// </summary>
        private void TradeAPI_OnSpreadPosition(Position position, string txID, bool isLast)
        {
            try
            {
                if (!IsSpread) return;
                if (position.Symbol == SpreadSymbol)
                {
                    viewModel.SpreadQty_AllAccount = position.Quantity;
                    viewModel.SpreadSumLongQty = position.SumLongQty;
                    viewModel.SpreadSumShortQty = position.SumShortQty;
                    viewModel.SpreadPnl_AllAccount = position.FloatProfitByDateString;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion
        /// <summary>
        /// Right-click on a quantity preset button. Tag "1" to "6" selects textBox_qty1 to
        /// textBox_qty6. That box is shown with the number from the button's content, then focused
        /// and fully selected for editing. An unknown tag opens nothing but still marks the event
        /// handled. A sender that is not a Button makes b null, and the resulting exception is
        /// logged, leaving the event unhandled.
        /// </summary>
        private void Btn_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Button b = sender as Button;
                if (b.Tag != null)
                {
                    TextBox tb = null;
                    switch (b.Tag.ToString())
                    {
                        case "1": tb = textBox_qty1; break;
                        case "2": tb = textBox_qty2; break;
                        case "3": tb = textBox_qty3; break;
                        case "4": tb = textBox_qty4; break;
                        case "5": tb = textBox_qty5; break;
                        case "6": tb = textBox_qty6; break;
                    }
                    if (tb != null)
                    {
                        tb.Text = GetNumber(b.Content).ToString();
                        tb.Visibility = Visibility.Visible;
                        tb.Focus();
                        tb.SelectAll();
                    }
                }
                // Marks the routed right-click as handled so later handlers on the route do not
                // process it again.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Group-account position callback. It behaves the same as OnPositionTrack and shares the
        /// isFirstPositionTrack flag with it.
        /// </summary>
        private void OnGrpAcctPositionTrack(Position pos, string txId, bool isLast)
        {
            // Updates need a trading account and a symbol, and the position must match the symbol,
            // broker ID and account ID exactly.
            if (m_tradingAccount == null)
                return;
            if (string.IsNullOrEmpty(Symbol))
                return;
            if (pos.Symbol != Symbol || pos.BrokerID != m_tradingAccount.BrokerId || pos.AccountID != m_tradingAccount.AccountId)
                return;

            SelectedAccount.Delta = pos.DDeltaString;
            SelectedAccount.Gamma = pos.DGammaString;
            SelectedAccount.Theta = pos.DThetaString;
            SelectedAccount.Vega = pos.DVegaString;
            // Whichever position callback first delivers a matching position starts the
            // column-width timer. After that the flag stays false, so later positions only refresh
            // the Greeks.
            if (isFirstPositionTrack)
            {
                isFirstPositionTrack = false;
                StartSetColumnWidthTimer(dataGrid_position);
            }

        }
        /// <summary>
        /// Copies the delta, gamma, theta and vega strings of the matching position into
        /// SelectedAccount.
        /// </summary>
        private void OnPositionTrack(Position pos, string txId, bool isLast)
        {
            if (m_tradingAccount == null)
                return;
            if (string.IsNullOrEmpty(Symbol))
                return;
            if (pos.Symbol != Symbol || pos.BrokerID != m_tradingAccount.BrokerId || pos.AccountID != m_tradingAccount.AccountId)
                return;

            SelectedAccount.Delta = pos.DDeltaString;
            SelectedAccount.Gamma = pos.DGammaString;
            SelectedAccount.Theta = pos.DThetaString;
            SelectedAccount.Vega = pos.DVegaString;
            if (isFirstPositionTrack)
            {
                isFirstPositionTrack = false;
                StartSetColumnWidthTimer(dataGrid_position);
            }
        }

        /// <summary>
        /// Resolves the symbol saved in the layout once symbol info becomes available. It does
        /// nothing after symbolInfo is set or when the layout has no symbol. A failed lookup leaves
        /// symbolInfo null, so the next update tries again.
        /// </summary>
        private void OnSymbolClassificationsUpdate()
        {
            if (symbolInfo == null && !string.IsNullOrEmpty(layoutSave.Symbol))
            {
                var symbol = SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);
                symbolInfo = symbol;
                if (symbolInfo != null)
                {
                    ApplySymbol(symbolInfo);
                    UpdateGroupAccountEnableStatus();
                }
            }
        }
        /// <summary>
        /// Raised by SymbolInfoService and forwarded to the layout-symbol resolution.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            OnSymbolClassificationsUpdate();
        }
        /// <summary>
        /// EventPlatform
        /// </summary>
        /// <param name="obj"></param>
        protected override void OnEventPlatformMessage(object obj)
        {
            // The base handler runs first. After it, only EventPlatformArgs whose Guid equals this
            // widget's channel are acted on, so messages for other widgets are ignored. Each case
            // is picked by EventPlatformChannel, and any exception is logged.
            try
            {
                base.OnEventPlatformMessage(obj);
                if (!(obj is EventPlatformArgs args))
                    return;
                if (args.Guid == channel)
                {

                    switch (args.EventPlatformChannel)
                    {
                        // Tab requests are ignored in spread mode. addType 0 works through
                        // mdiWindow.AddTab and addType 1 through AddMdiChild. Any other addType
                        // skips both but still reaches the LastTradingAccount check below.
                        case EventPlatformChannelEnum.AddNewTab:
                            if (IsSpread)
                                return;
                            if (args is AddNewTabEventPlatformArgs tabargs)
                            {
                                commonLogs.Debug(this, "[OnEventPlatformMessage] ............1");
                                var addType = tabargs.AddType;
                                var isAddNewTab = tabargs.IsAddNewTab;
                                commonLogs.Debug(this, "[OnEventPlatformMessage] ............2");

                                if (addType == 0)
                                {
                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............3");
                                    // Opens a tab for each symbol. The third AddTab argument is
                                    // true only for the first symbol of a list.
                                    if (isAddNewTab)
                                    {
                                        if (args.Args is SymbolInfoBase symbolInfoBase)
                                        {
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............3-1 " + symbolInfoBase.Symbol);
                                            mdiWindow.AddTab(symbolInfoBase, symbolInfoBase.Name, true);
                                        }
                                        else if (args.Args is List<SymbolInfoBase> list)
                                        {
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............3-2 " + list.Count);
                                            for (int i = 0; i < list.Count; i++)
                                            {
                                                if (i == 0)
                                                    mdiWindow.AddTab(list[i], list[i].Name, true);
                                                else
                                                    mdiWindow.AddTab(list[i], list[i].Name, false);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The widget itself takes the symbol. isResetData is
                                        // cleared before ApplySymbol, and then the current account
                                        // is republished. The Tag update is queued on the
                                        // dispatcher and reads symbolInfo when it runs, not when
                                        // it is queued.
                                        commonLogs.Debug(this, "[OnEventPlatformMessage] ............4");
                                        if (args.Args is SymbolInfoBase symbolInfoBase)
                                        {
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............4-1 " + symbolInfoBase.Symbol);
                                            isResetData = false;
                                            ApplySymbol(symbolInfoBase);
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { Tag = symbolInfo.Name; this_tag = Tag.ToString(); }));
                                            ApplyAccount(m_tradingAccount);
                                        }
                                        else if (args.Args is List<SymbolInfoBase> list)
                                        {
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............4-2 " + list.Count);
                                            // The first symbol goes into this widget, and every
                                            // later symbol opens its own tab.
                                            for (int i = 0; i < list.Count; i++)
                                            {
                                                if (i == 0)
                                                {
                                                    isResetData = false;
                                                    ApplySymbol(list[i]);
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { Tag = symbolInfo.Name; this_tag = Tag.ToString(); }));
                                                    ApplyAccount(m_tradingAccount);
                                                }
                                                else
                                                {
                                                    // Here i is at least 1, so the flag passed is always
                                                    // false.
                                                    mdiWindow.AddTab(list[i], list[i].Name, i == 0 ? true : false);
                                                }
                                            }
                                        }
                                        else if (args.Args is List<string> list2)
                                        {
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............4-3 " + list2.Count);
                                            // A three-string list whose first entry contains
                                            // m_strSpreadSymbolTitle is read as spread symbol, leg
                                            // A and leg B. It is registered through
                                            // GreeksService.EditSpread with a fixed formula and
                                            // CalBidAsk 1, then stored and applied. Any other
                                            // string list is ignored.
                                            if (list2.Count > 0 && list2[0].Contains(m_strSpreadSymbolTitle) && list2.Count == 3)
                                            {
                                                SpreadSetting spreadSetting = new SpreadSetting();
                                                spreadSetting.Symbol = list2[0];
                                                spreadSetting.SymbolName = spreadSetting.Symbol;
                                                spreadSetting.SymbolA = list2[1];
                                                spreadSetting.SymbolB = list2[2];
                                                spreadSetting.Formula = "A.Price-B.Price+A.STK";
                                                spreadSetting.CalBidAsk = 1;
                                                FlashOrderBoxModule.GreeksService.EditSpread(spreadSetting);
                                                SpreadSymbol = list2[0];
                                                SymbolA = list2[1];
                                                SymbolB = list2[2];
                                                isResetData = false;
                                                ApplySpread(SpreadSymbol);
                                            }
                                        }
                                    }
                                }
                                else if (addType == 1)
                                {
                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............5");
                                    if (args.Args is SymbolInfoBase symbolInfoBase)
                                    {
                                        commonLogs.Debug(this, "[OnEventPlatformMessage] ............5-1 " + symbolInfoBase.Symbol);
                                        // addType 1: a widget without a symbol takes the symbol
                                        // itself; otherwise the symbol opens in a new MDI child
                                        // window.
                                        if (symbolInfo == null)
                                        {
                                            isResetData = false;
                                            ApplySymbol(symbolInfoBase);
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { Tag = symbolInfo.Name; this_tag = Tag.ToString(); }));
                                            ApplyAccount(m_tradingAccount);
                                        }
                                        else
                                        {
                                            mdiWindow.AddMdiChild(symbolInfoBase, symbolInfoBase.Name);
                                        }
                                    }
                                    else if (args.Args is List<SymbolInfoBase> list)
                                    {
                                        commonLogs.Debug(this, "[OnEventPlatformMessage] ............5-2 " + list.Count);
                                        for (int i = 0; i < list.Count; i++)
                                        {
                                            // Only the first list entry can be applied here, and
                                            // only while no symbol is set; every other entry opens
                                            // a child window.
                                            if (i == 0 && symbolInfo == null)
                                            {
                                                isResetData = false;
                                                ApplySymbol(list[0]);
                                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { Tag = symbolInfo.Name; this_tag = Tag.ToString(); }));
                                                ApplyAccount(m_tradingAccount);
                                            }
                                            else
                                                mdiWindow.AddMdiChild(list[i], list[i].Name);
                                        }
                                    }
                                }
                                // After a tab request, the last used account is reapplied if it
                                // can trade m_symbolInfoBase. Its OrderExchange must equal the
                                // exchange code or list it among colon-separated codes, and the
                                // symbol type must be in SymbolTypeHashSet. Example: OrderExchange
                                // "E1:E2" matches code "E2".
                                if (LastTradingAccount != null)
                                {
                                    if (m_symbolInfoBase != null)
                                    {
                                        if (LastTradingAccount.OrderExchange == m_symbolInfoBase.ExchangeInfo.Code ||
                                            LastTradingAccount.OrderExchange.Split(new char[1] { ':' }).Contains(m_symbolInfoBase.ExchangeInfo.Code))
                                        {
                                            if (LastTradingAccount.SymbolTypeHashSet.Contains(m_symbolInfoBase.SymbolType))
                                            {
                                                ApplyAccount(LastTradingAccount);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        // Account change. Invoke runs synchronously on the UI thread, so the lock
                        // status and the cleared account and spread figures are in place before a
                        // new account is chosen. The spread recalculation is only queued.
                        case EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:

                            Dispatcher.Invoke(new Action(() => { UpdateLockAccountStatus(); }));

                            Dispatcher.Invoke(new Action(() =>
                            {
                                SelectedAccount.AccountDataClear();

                                viewModel.SpreadQty = 0;
                                viewModel.SpreadSumLongQty = 0;
                                viewModel.SpreadSumShortQty = 0;
                                viewModel.SpreadPnl = "";
                                viewModel.SpreadPnl2 = "";
                                viewModel.SpreadQty_AllAccount = 0;
                                viewModel.SpreadPnl_AllAccount = "";
                                AddCalcSpreadPositionQtyQueue();

                            }));
                            // The message may carry no TradingAccount. That is logged, and if no
                            // pending pair matches, null is passed on to AcceptTradingAccount.
                            var tradingAccount = args.Args as TradingAccount;

                            if (tradingAccount == null)
                            {
                                commonLogs.Debug(this, "[OnEventPlatformMessage] TradingAccountSelected tradingAccount is null");
                            }
                            if (tradingAccount != null)
                            {
                                commonLogs.Debug(this, "[OnEventPlatformMessage] TradingAccountSelected " + tradingAccount.BrokerId + " " + tradingAccount.AccountId);
                            }
                            bool isApplyAccount = false;
                            // A pending broker/account pair, stored earlier in m_broker and
                            // m_account, takes priority over the selected account when it can
                            // trade the current symbol. The pair is used once and then cleared,
                            // whether or not it matched. While symbolInfo is unresolved, no
                            // pending account matches.
                            if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                            {
                                commonLogs.Debug(this, "[OnEventPlatformMessage] m_broker=" + m_broker + " m_account=" + m_account);

                                // Scans TradeAPI's trading accounts. The first one matching the
                                // pending pair, exchange and symbol type is applied and accepted,
                                // and the scan stops there.
                                foreach (var item in TradeAPI.GetTradingAccount())
                                {
                                    if (symbolInfo != null && item.BrokerId == m_broker && item.AccountId == m_account)
                                    {
                                        if (item.OrderExchange == symbolInfo.ExchangeInfo.Code ||
                                    item.OrderExchange.Split(new char[1] { ':' }).Contains(symbolInfo.ExchangeInfo.Code))
                                        {
                                            if (item.SymbolTypeHashSet.Contains(symbolInfo.SymbolType))
                                            {
                                                isApplyAccount = true;
                                                ApplyTradingAccount(item);
                                                commonLogs.Debug(this, "[OnEventPlatformMessage] 1 TradingAccountSelected AcceptTradingAccount" + item.BrokerId + " " + item.AccountId);
                                                AcceptTradingAccount(item);
                                                break;
                                            }
                                        }
                                    }
                                }
                                m_broker = "";
                                m_account = "";
                            }
                            // Fallback: the account from the message is accepted as given.
                            if (!isApplyAccount)
                            {
                                commonLogs.Debug(this, "[OnEventPlatformMessage] 2 TradingAccountSelected AcceptTradingAccount");
                                AcceptTradingAccount(args.Args as TradingAccount);
                            }
                            // Once the view is loaded, the window is told whether an account is
                            // present. SetNoAccount(false) is sent only when the account is locked
                            // and none is set, and it runs at ContextIdle priority.
                            if (isLoaded)
                            {
                                if (viewModel.LockAccount && m_tradingAccount == null)
                                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => { mdiWindow.SetNoAccount(false); }));
                                else
                                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => { mdiWindow.SetNoAccount(true); }));

                                // Remembered only when both an account and a symbol are set; the
                                // AddNewTab path reapplies this account to new symbols.
                                if (m_tradingAccount != null && m_symbolInfoBase != null)
                                {
                                    LastTradingAccount = m_tradingAccount;
                                }
                            }

                            break;
                        // Spread from a saved layout. An empty guid reloads the current
                        // SpreadGuid, if there is one, without calling ApplySpread. A non-empty
                        // guid loads that spread and applies SpreadSymbol. Both paths clear the
                        // five leg broker/account strings before LoadSpread. Payloads that are not
                        // strings are ignored.
                        case EventPlatformChannelEnum.SetSpreadFromLayout:
                            {
                                if (args.Args is string guid)
                                {
                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............5-1 " + guid);
                                    if (string.IsNullOrEmpty(guid))
                                    {
                                        if (!string.IsNullOrEmpty(SpreadGuid))
                                        {
                                            m_BrokerAccountA = "";
                                            m_BrokerAccountB = "";
                                            m_BrokerAccountC = "";
                                            m_BrokerAccountD = "";
                                            m_BrokerAccountE = "";
                                            LoadSpread(SpreadGuid);
                                        }
                                    }
                                    else
                                    {
                                        m_BrokerAccountA = "";
                                        m_BrokerAccountB = "";
                                        m_BrokerAccountC = "";
                                        m_BrokerAccountD = "";
                                        m_BrokerAccountE = "";
                                        LoadSpread(guid);
                                        isResetData = false;
                                        ApplySpread(SpreadSymbol);
                                    }
                                }
                            }
                            break;
                        // Sync messages that arrive before the view is loaded are dropped, and
                        // SyncSymbol keeps its old value.
                        case EventPlatformChannelEnum.SetSyncSymbol:
                            {
                                if (args is SetSyncSymbolEventPlatformArgs ssargs)
                                {
                                    if (isLoaded)
                                    {
                                        SyncSymbol = ssargs.IsSync;
                                        if (changeSymbolPlatform != null)
                                        {
                                            // The handler is always removed first and added back
                                            // only when syncing is on, so the subscription follows
                                            // the latest flag.
                                            changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                            if (SyncSymbol)
                                                changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Reloads the order type matrix for the selected account and broker, then the market TIF.
        /// The message object is not used.
        /// </summary>
        private void OnOrderTypeMatrixUpdate(object obj)
        {
            try
            {
                this.GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, false);
                GetMarketTIF();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

        }

        /// <summary>
        /// Symbol-sync handler. It applies a SymbolInfoBase payload with isResetData cleared.
        /// Unlike the tab path, it does not update Tag or republish the account, and other payloads
        /// are ignored.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs args1)
                {
                    if (args1.Args is SymbolInfoBase symbolInfoBase)
                    {
                        commonLogs.Debug(this, "[OnChangeSymbol] " + symbolInfoBase.Symbol);
                        isResetData = false;
                        ApplySymbol(symbolInfoBase);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Publishes the account, which may be null, on this widget's channel with this widget as
        /// sender. It does not change any local state itself.
        /// </summary>
        private void ApplyAccount(TradingAccount tradingAccount)
        {
            AccountApplyEventPlatformArgs args = new AccountApplyEventPlatformArgs(this, channel);
            args.TradingAccount = tradingAccount;
            eventPlatform.Publish(args);
        }
    }
}
