/*
 * Connects a symbol-bound order widget to quote, symbol-info and trade event sources, and handles
 * platform messages that add tabs, switch the trading account or turn symbol syncing on and off.
 * SubscriptionEvent attaches the service handlers plus the quantity button, edit box, cancel
 * button and grid handlers. UnSubscriptionEvent removes only the service and trade handlers.
 * Several members share state: m_tradingAccount, symbolInfo, the pending m_broker/m_account pair,
 * LastTradingAccount and isFirstPositionTrack. OnEventPlatformMessage acts only on messages whose
 * Guid equals this.channel. Account and symbol changes made there are published back through
 * ApplyAccount, or reach the widget through ApplySymbol and AcceptTradingAccount.
 */
#pragma warning disable 1591
#pragma warning disable 618, 1573
#pragma warning disable 169, 219
#pragma warning disable CS1634, CS1591

using System;
using System.Collections.Generic;
using System.Linq;

namespace FlashOrderBox.Views {
    
    
    /// <summary>
    /// FlashOrderBoxLite
    /// </summary>
    public partial class FlashOrderBoxLite : Puzzle.Predefine.Domains.SimpleSymbolWidget {
        
        /// <summary>
        /// Refreshes the held account only when it is a group account. It scans
        /// TradeAPI.GetTradingAccount() for the first entry with the same BrokerId and AccountId
        /// and passes that entry to AcceptTradingAccount. With no match, or with a null or
        /// non-group account, nothing changes.
        /// </summary>
        private void OnAccountUpdate() {
            if (m_tradingAccount != default(Puzzle.Predefine.Domains.Services.Order.TradingAccount) && m_tradingAccount.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Group) {
                foreach (var t in TradeAPI.GetTradingAccount()) {
                    if (t.BrokerId == this.m_tradingAccount.BrokerId && t.AccountId == this.m_tradingAccount.AccountId) {
                        this.AcceptTradingAccount(t);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Every += adds one more handler, so calling this twice without UnSubscriptionEvent in
        /// between makes each handler run twice per event. If any line throws, the handlers above
        /// it stay attached, the rest are skipped, and the exception is only logged.
        /// </summary>
        private void SubscriptionEvent() {
            try {
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnGreeksData += QuoteAPI_OnGreeksData;
                SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
                TradeAPI.OnQueryExecutionReport += TradeAPI_OnQueryExecutionReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnPosition += TradeAPI_OnPosition;
                TradeAPI.OnPositionRemove += TradeAPI_OnPositionRemove;
                TradeAPI.OnGrpAcctPosition += TradeAPI_OnGrpAcctPosition;
                TradeAPI.OnGrpAcctPositionRemove += TradeAPI_OnGrpAcctPositionRemove;
                TradeAPI.OnBalanceMargin += TradeAPI_OnBalanceMargin;
                // Position updates also arrive through the module's OrderService, feeding
                // OnPositionTrack and OnGrpAcctPositionTrack, which refresh the Greek values.
                FlashOrderBoxModule.OrderService.OnPosition += OnPositionTrack;
                FlashOrderBoxModule.OrderService.OnGrpAcctPosition += OnGrpAcctPositionTrack;
                TradeAPI.OnAccountUpdate += OnAccountUpdate;
                // The six preset quantity buttons share one left-click handler. On right-click,
                // each opens the edit box that matches its Tag in Btn_MouseRightButtonUp.
                btn_1.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_5.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_10.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_20.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_50.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_100.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_1.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_5.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_10.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_20.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_50.MouseRightButtonUp += Btn_MouseRightButtonUp;
                btn_100.MouseRightButtonUp += Btn_MouseRightButtonUp;
                // Removing the context menu stops the usual TextBox cut/copy/paste menu from
                // showing on right-click, which textBox_qty handles itself.
                this.textBox_qty.ContextMenu = null;
                //鍵盤
                this.textBox_qty.GotKeyboardFocus += textBox_qty_GotKeyboardFocus;
                this.textBox_qty.PreviewMouseLeftButtonDown += textBox_qty_PreviewMouseLeftButtonDown;
                this.textBox_qty.PreviewMouseRightButtonDown += textBox_qty_PreviewMouseRightButtonDown;
                this.textBox_qty.TextChanged += textBox_qty_TextChanged;
                // textBox_qty1 to textBox_qty6 are the edit boxes paired with the button tags "1"
                // to "6". They share one set of key and focus handlers, so those handlers must
                // work out from the sender which box fired.
                this.textBox_qty1.KeyDown += textBox_qty_KeyDown;
                this.textBox_qty2.KeyDown += textBox_qty_KeyDown;
                this.textBox_qty3.KeyDown += textBox_qty_KeyDown;
                this.textBox_qty4.KeyDown += textBox_qty_KeyDown;
                this.textBox_qty5.KeyDown += textBox_qty_KeyDown;
                this.textBox_qty6.KeyDown += textBox_qty_KeyDown;
                this.textBox_qty1.LostFocus += textBox_qty_LostFocus;
                this.textBox_qty2.LostFocus += textBox_qty_LostFocus;
                this.textBox_qty3.LostFocus += textBox_qty_LostFocus;
                this.textBox_qty4.LostFocus += textBox_qty_LostFocus;
                this.textBox_qty5.LostFocus += textBox_qty_LostFocus;
                this.textBox_qty6.LostFocus += textBox_qty_LostFocus;
                this.textBox_qty1.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                this.textBox_qty2.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                this.textBox_qty3.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                this.textBox_qty4.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                this.textBox_qty5.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                this.textBox_qty6.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                this.btn_CancelALL.Click += this.CancelAll_Click;
                this.btn_CancelBuy.Click += this.btnCancelBuy_Click;
                this.btn_CancelSell.Click += this.btnCancelSell_Click;
                this.myDataGrid.PreviewMouseWheel += myDataGrid_PreviewMouseWheel;
            } catch (Exception ex) {
                commonLogs.Error(this, ex);
            }
        }
        
        private void UnSubscriptionEvent() {
            try {
                // Removes exactly the service and trade handlers added in SubscriptionEvent, in
                // the same order. The button, text box and grid handlers are not detached here.
                QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
                QuoteAPI.OnGreeksData -= QuoteAPI_OnGreeksData;
                SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
                TradeAPI.OnQueryExecutionReport -= TradeAPI_OnQueryExecutionReport;
                TradeAPI.OnReportReset -= TradeAPI_OnReportReset;
                TradeAPI.OnExecutionReport -= TradeAPI_OnExecutionReport;
                TradeAPI.OnPosition -= TradeAPI_OnPosition;
                TradeAPI.OnPositionRemove -= TradeAPI_OnPositionRemove;
                TradeAPI.OnGrpAcctPosition -= TradeAPI_OnGrpAcctPosition;
                TradeAPI.OnGrpAcctPositionRemove -= TradeAPI_OnGrpAcctPositionRemove;
                TradeAPI.OnBalanceMargin -= TradeAPI_OnBalanceMargin;
                FlashOrderBoxModule.OrderService.OnPosition -= OnPositionTrack;
                FlashOrderBoxModule.OrderService.OnGrpAcctPosition -= OnGrpAcctPositionTrack;
                TradeAPI.OnAccountUpdate -= OnAccountUpdate;
            } catch (Exception ex) {
                commonLogs.Error(this, ex);
            }
        }
        
        /// <summary>
        /// Opens the hidden edit box tied to a preset button so its quantity can be changed. The
        /// button's Tag string picks the box, for example Tag "3" selects textBox_qty3. A null Tag,
        /// or one outside "1" to "6", leaves txt null and shows nothing.
        /// </summary>
        private void Btn_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                // If the sender is not a Button, btn is null and reading Tag throws; the catch
                // below logs it.
                var btn = sender as System.Windows.Controls.Button;
                if (btn.Tag != default(object)) {
                    System.Windows.Controls.TextBox txt = null;
                    switch (btn.Tag.ToString()) {
                        case "1":
                            txt = this.textBox_qty1;
                            break;
                        case "2":
                            txt = this.textBox_qty2;
                            break;
                        case "3":
                            txt = this.textBox_qty3;
                            break;
                        case "4":
                            txt = this.textBox_qty4;
                            break;
                        case "5":
                            txt = this.textBox_qty5;
                            break;
                        case "6":
                            txt = this.textBox_qty6;
                            break;
                    }
                    if (txt != default(object)) {
                        // The box starts with the button's current numeric content. After Focus,
                        // SelectAll makes the first keystroke replace the whole value.
                        txt.Text = GetNumber(btn.Content).ToString();
                        txt.Visibility = System.Windows.Visibility.Visible;
                        txt.Focus();
                        txt.SelectAll();
                    }
                }
                // Marks the right-click as handled even when no box matched, so it does not bubble
                // further.
                e.Handled = true;

            } catch (Exception ex) {
                commonLogs.Error(this, ex);
            }
        }
        
        /// <summary>
        /// Handles group-account position updates; its body is identical to OnPositionTrack. It
        /// returns early if no account is held, no symbol is set, or the position's symbol, broker
        /// or account differs from the current ones.
        /// </summary>
        private void OnGrpAcctPositionTrack(Puzzle.Predefine.Domains.Services.Order.Position pos, string txId, bool isLast) {
            if (m_tradingAccount == default(Puzzle.Predefine.Domains.Services.Order.TradingAccount)) {
                return;
            }
            if (string.IsNullOrEmpty(Symbol)) {
                return;
            }
            if (pos.Symbol != Symbol || pos.BrokerID != m_tradingAccount.BrokerId || pos.AccountID != m_tradingAccount.AccountId) {
                return;
            }
            // Copies the display strings for delta, gamma, theta and vega into SelectedAccount;
            // the other position fields are not read here.
            SelectedAccount.Delta = pos.DDeltaString;
            SelectedAccount.Gamma = pos.DGammaString;
            SelectedAccount.Theta = pos.DThetaString;
            SelectedAccount.Vega = pos.DVegaString;
            // isFirstPositionTrack makes the column-width timer on dataGrid_position start once,
            // on the first matching update while the flag is true. Later updates only refresh the
            // Greek values.
            if (isFirstPositionTrack) {
                isFirstPositionTrack = false;
                StartSetColumnWidthTimer(dataGrid_position);
            }
        }

        /// <summary>
        /// Handles single-account position updates. The filtering and Greek copying work as in
        /// OnGrpAcctPositionTrack: only a position for this Symbol, BrokerId and AccountId gets
        /// through.
        /// </summary>
        private void OnPositionTrack(Puzzle.Predefine.Domains.Services.Order.Position pos, string txId, bool isLast) {
            if (m_tradingAccount == default(Puzzle.Predefine.Domains.Services.Order.TradingAccount)) {
                return;
            }
            if (string.IsNullOrEmpty(Symbol)) {
                return;
            }
            if (pos.Symbol != Symbol || pos.BrokerID != m_tradingAccount.BrokerId || pos.AccountID != m_tradingAccount.AccountId) {
                return;
            }
            SelectedAccount.Delta = pos.DDeltaString;
            SelectedAccount.Gamma = pos.DGammaString;
            SelectedAccount.Theta = pos.DThetaString;
            SelectedAccount.Vega = pos.DVegaString;
            if (isFirstPositionTrack) {
                isFirstPositionTrack = false;
                StartSetColumnWidthTimer(dataGrid_position);
            }
        }
        
        /// <summary>
        /// Lazily resolves the saved layout symbol once symbol data becomes available. It acts only
        /// while symbolInfo is null and layoutSave.Symbol is non-empty. If the lookup still returns
        /// null, symbolInfo stays null and the next SymbolInfoUpdate tries again. Once it succeeds,
        /// later updates do nothing.
        /// </summary>
        private void OnSymbolClassificationsUpdate() {
            if (symbolInfo == default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                if (!string.IsNullOrEmpty(layoutSave.Symbol)) {
                    Puzzle.Predefine.Domains.SymbolInfoBase symbol = SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);
                    this.symbolInfo = symbol;
                    if (symbolInfo != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                        // Applies the symbol first, then refreshes the group-account enable state,
                        // which can depend on the symbol just set.
                        ApplySymbol(symbolInfo);
                        this.UpdateGroupAccountEnableStatus();
                    }
                }
            }
        }
        
        private void SymbolInfoService_SymbolInfoUpdate() {
            // The symbol-info service event is forwarded unchanged, so every update runs the lazy
            // resolution above.
            OnSymbolClassificationsUpdate();
        }
        
        /// <summary>
        /// Runs the base handling first, then reacts only to EventPlatformArgs whose Guid equals
        /// this widget's channel; messages for other channels are ignored. Three channels are
        /// handled: adding tabs, account changes and symbol-sync toggling. Any exception is logged
        /// and not rethrown.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj) {
            try {
                base.OnEventPlatformMessage(obj);
                Puzzle.Predefine.Domains.EventPlatformArgs arg = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                if (arg != default(object) && arg.Guid == this.channel) {
                    switch (arg.EventPlatformChannel) {
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab:
                            if (arg != default(object)) {
                                // Only AddNewTabEventPlatformArgs carry AddType and IsAddNewTab;
                                // any other argument type on this channel does nothing.
                                Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs addNewTabEvent = arg as Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs;
                                if (addNewTabEvent != default(object)) {
                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............1");
                                    int addType = addNewTabEvent.AddType;
                                    bool isAddNewTab = addNewTabEvent.IsAddNewTab;
                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............2");
                                    // AddType 0 works with tabs in mdiWindow and AddType 1 with
                                    // MDI children. Other values skip both branches, but the
                                    // LastTradingAccount restore step below still runs.
                                    if (addType == 0) {
                                        commonLogs.Debug(this, "[OnEventPlatformMessage] ............3");
                                        if (isAddNewTab) { // 新增分頁
                                            // Args may be a single SymbolInfoBase or a List of
                                            // them. The single form is tried first, and the list
                                            // cast is used only when it fails.
                                            Puzzle.Predefine.Domains.SymbolInfoBase symbol = arg.Args as Puzzle.Predefine.Domains.SymbolInfoBase;
                                            if (symbol != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                                commonLogs.Debug(this, "[OnEventPlatformMessage] ............3-1 " + symbol.Symbol);
                                                mdiWindow.AddTab(symbol, symbol.Name, true);
                                            } else {
                                                List<Puzzle.Predefine.Domains.SymbolInfoBase> symbols = arg.Args as List<Puzzle.Predefine.Domains.SymbolInfoBase>;
                                                if (symbols != default(List<Puzzle.Predefine.Domains.SymbolInfoBase>)) {
                                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............3-2 " + symbols.Count);
                                                    for (int i = 0; i < symbols.Count; i++) {
                                                        // Passing i == 0 as the third argument makes only
                                                        // the first symbol of the list get true; every later
                                                        // tab is added with false.
                                                        mdiWindow.AddTab(symbols[i], symbols[i].Name, i == 0);
                                                    }
                                                }
                                            }
                                        } else { // 開原本分頁
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............4");
                                            // Loads the symbol into this widget instead of opening
                                            // a new tab. isResetData is cleared before
                                            // ApplySymbol, as it is before every ApplySymbol call
                                            // in this file.
                                            Puzzle.Predefine.Domains.SymbolInfoBase symbol = arg.Args as Puzzle.Predefine.Domains.SymbolInfoBase;
                                            if (symbol != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                                commonLogs.Debug(this, "[OnEventPlatformMessage] ............4-1 " + symbol.Symbol);
                                                isResetData = false;
                                                ApplySymbol(symbol);
                                                // The Tag update is queued on the dispatcher, so it
                                                // reads symbolInfo when it runs, after ApplySymbol
                                                // has returned. this_tag keeps the same text as a
                                                // string.
                                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new System.Threading.ThreadStart(() => {
                                                        this.Tag = symbolInfo.Name;
                                                        this_tag = this.Tag.ToString();
                                                    }));
                                          
                                                // Publishes the currently held account on this
                                                // channel after the symbol switch.
                                                ApplyAccount(m_tradingAccount); //這邊是 同步 流動委託簿 的  設定交易帳戶功能
                                            }
                                            else
                                            {
                                                List<Puzzle.Predefine.Domains.SymbolInfoBase> symbols = arg.Args as List<Puzzle.Predefine.Domains.SymbolInfoBase>;
                                                if (symbols != default(List<Puzzle.Predefine.Domains.SymbolInfoBase>))
                                                {
                                                    commonLogs.Debug(this, "[OnEventPlatformMessage] ............4-2 " + symbols.Count);
                                                    for (int i = 0; i < symbols.Count; i++)
                                                    {
                                                        // For a list, only the first symbol replaces this
                                                        // widget's symbol; the rest become new tabs. With
                                                        // three symbols, the first is applied here and the
                                                        // second and third go to AddTab with false.
                                                        Puzzle.Predefine.Domains.SymbolInfoBase info = symbols[i];
                                                        if (i == 0)
                                                        {
                                                            isResetData = false;
                                                            ApplySymbol(info);
                                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                                            {
                                                                this.Tag = symbolInfo.Name;
                                                                this_tag = Tag.ToString();
                                                            }));
                                                            ApplyAccount(m_tradingAccount);
                                                        }
                                                        else
                                                        {
                                                            // Inside this else i is never 0, so i == 0 always
                                                            // evaluates to false here.
                                                            mdiWindow.AddTab(symbols[i], symbols[i].Name, i == 0);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    } else if (addType == 1) {
                                        commonLogs.Debug(this, "[OnEventPlatformMessage] ............5");
                                        // AddType 1 fills this widget only if it has no symbol
                                        // yet. Otherwise the symbol is opened as a separate MDI
                                        // child through AddMdiChild.
                                        Puzzle.Predefine.Domains.SymbolInfoBase symbol = arg.Args as Puzzle.Predefine.Domains.SymbolInfoBase;
                                        if (symbol != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............5-1 " + symbol.Symbol);
                                            if (symbolInfo == default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                                isResetData = false;
                                                ApplySymbol(symbol);
                                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new System.Threading.ThreadStart(() => {
                                                        this.Tag = symbolInfo.Name;
                                                        this_tag = this.Tag.ToString();
                                                    }));
                                                ApplyAccount(m_tradingAccount);
                                            } else {
                                                mdiWindow.AddMdiChild(symbol, symbol.Name);
                                            }
                                        } else {
                                            List<Puzzle.Predefine.Domains.SymbolInfoBase> symbols = arg.Args as List<Puzzle.Predefine.Domains.SymbolInfoBase>;
                                            if (symbols != default(List<Puzzle.Predefine.Domains.SymbolInfoBase>)) {
                                                commonLogs.Debug(this, "[OnEventPlatformMessage] ............5-2 " + symbols.Count);
                                                for (int i = 0; i < symbols.Count; i++) {
                                                    // The first list entry fills this widget only when
                                                    // symbolInfo is still null. Every other entry
                                                    // becomes an MDI child. For a two-symbol list
                                                    // arriving when a symbol is already set, both go to
                                                    // AddMdiChild.
                                                    if (i == 0 && symbolInfo == default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                                        isResetData = false;
                                                        ApplySymbol(symbols[0]);
                                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                            new System.Threading.ThreadStart(() => {
                                                                this.Tag = symbolInfo.Name;
                                                                this_tag = this.Tag.ToString();
                                                            }));
                                                        ApplyAccount(m_tradingAccount);
                                                    } else {
                                                        mdiWindow.AddMdiChild(symbols[i], symbols[i].Name);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // After any tab change, restores the last used account if it
                                    // can trade m_symbolInfoBase. Its OrderExchange must equal the
                                    // exchange code or contain it as a colon-separated item, and
                                    // its SymbolTypeHashSet must contain the symbol type. For
                                    // example, OrderExchange "A:B" splits to ["A","B"], which
                                    // matches code "B".
                                    if (LastTradingAccount != default(Puzzle.Predefine.Domains.Services.Order.TradingAccount)) {
                                        if (m_symbolInfoBase != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                            if (LastTradingAccount.OrderExchange == m_symbolInfoBase.ExchangeInfo.Code || LastTradingAccount.OrderExchange.Split(':').Contains(m_symbolInfoBase.ExchangeInfo.Code)) {
                                                if (LastTradingAccount.SymbolTypeHashSet.Contains(m_symbolInfoBase.SymbolType)) {
                                                    this.ApplyAccount(LastTradingAccount);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:
                            // Dispatcher.Invoke is synchronous, so the lock status is updated and
                            // the old account data is cleared before the account lookup below
                            // starts.
                            this.Dispatcher.Invoke(() => {
                                UpdateLockAccountStatus();
                            }); 
                            this.Dispatcher.Invoke(()=>{
                                SelectedAccount.AccountDataClear();
                            });
                            Puzzle.Predefine.Domains.Services.Order.TradingAccount tradingAccount = arg.Args as Puzzle.Predefine.Domains.Services.Order.TradingAccount;
                            if (tradingAccount == default(object)) {
                                commonLogs.Debug(this, $"[OnEventPlatformMessage] TradingAccountSelected tradingAccount is null");
                            }
                            if (tradingAccount != default(object)) {
                                commonLogs.Debug(this, $"[OnEventPlatformMessage] TradingAccountSelected {tradingAccount.BrokerId} {tradingAccount.AccountId}");
                            }
                            // A pending broker/account pair takes priority over the account
                            // carried by the message. It is used only if that account's exchange
                            // and symbol types cover symbolInfo.
                            bool isFind = false;
                            if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account)) {
                                commonLogs.Debug(this, $"[OnEventPlatformMessage] m_broker={m_broker} m_account={m_account}");
                                foreach (var account in TradeAPI.GetTradingAccount()) {
                                    if (account.BrokerId == m_broker && account.AccountId == m_account) {
                                        if (account.OrderExchange == symbolInfo.ExchangeInfo.Code || account.OrderExchange.Split(':').Contains(symbolInfo.ExchangeInfo.Code)) {
                                            if (account.SymbolTypeHashSet.Contains(symbolInfo.SymbolType)) {
                                                isFind = true;
                                                this.ApplyTradingAccount(account);
                                                commonLogs.Debug(this, $"[OnEventPlatformMessage] 1 TradingAccountSelected AcceptTradingAccount{account.BrokerId} {account.AccountId}");
                                                this.AcceptTradingAccount(account);
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The pending pair is cleared after a single lookup, whether or
                                // not it matched, so it is consulted only once.
                                m_broker = "";
                                m_account = "";
                            }
                            if (!isFind) {
                                commonLogs.Debug(this, $"[OnEventPlatformMessage] 2 TradingAccountSelected AcceptTradingAccount");
                                // Falls back to the account in the message. The as cast yields
                                // null for any other argument type, and that null is what
                                // AcceptTradingAccount receives.
                                AcceptTradingAccount(arg.Args as Puzzle.Predefine.Domains.Services.Order.TradingAccount);
                            }
                            if (isLoaded) {
                                // SetNoAccount gets false only when the account is locked and none
                                // is held; every other case passes true. The call is queued at
                                // ContextIdle, so it runs after higher-priority dispatcher work
                                // such as layout and rendering.
                                if (viewModel.LockAccount && m_tradingAccount==null)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                                    {
                                        mdiWindow.SetNoAccount(false);
                                    }));
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                                    {
                                        mdiWindow.SetNoAccount(true);
                                    }));
                                }

                                // LastTradingAccount is updated only when both an account and
                                // m_symbolInfoBase are set. It is the value the AddNewTab branch
                                // later tries to restore.
                                if (m_tradingAccount != default(Puzzle.Predefine.Domains.Services.Order.TradingAccount)) {
                                    if (m_symbolInfoBase != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                                        LastTradingAccount = m_tradingAccount;
                                    }
                                }
                            }
                            break;
                        case Puzzle.Predefine.Enum.EventPlatformChannelEnum.SetSyncSymbol:
                            Puzzle.Predefine.Domains.SetSyncSymbolEventPlatformArgs setSyncEvent = arg as Puzzle.Predefine.Domains.SetSyncSymbolEventPlatformArgs;
                            if (setSyncEvent != default(object)) {
                                if (isLoaded) {
                                    // The stored sync flag changes only after the widget has
                                    // loaded. OnChangeSymbol is always unsubscribed first, so each
                                    // toggle goes through one unsubscribe and, when sync is on,
                                    // one fresh subscribe.
                                    SyncSymbol = setSyncEvent.IsSync;
                                    if (changeSymbolPlatform != default(object)) {
                                        changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                        if (SyncSymbol) {
                                            changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            } catch (Exception ex) {
                commonLogs.Error(this, ex);
            }
        }
        
        /// <summary>
        /// Reloads the order-type matrix for SelectedAccount's account and broker, with false as
        /// the third argument, then reloads the market time-in-force values. The matrix is fetched
        /// before the time-in-force step runs.
        /// </summary>
        private void OnOrderTypeMatrixUpdate(object obj) {
            try {
                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID, false);
                GetMarketTIF();
            }
            catch (Exception ex) {
                commonLogs.Error(this, ex);
            }
        }
        
        /// <summary>
        /// Receives symbol changes from the shared change-symbol channel while sync is on. It
        /// applies the symbol in place without adding a tab or publishing an account; arguments
        /// that are not a SymbolInfoBase are ignored.
        /// </summary>
        private void OnChangeSymbol(object obj) {
            try {
                Puzzle.Predefine.Domains.EventPlatformArgs arg = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                if (arg != default(object)) {
                    Puzzle.Predefine.Domains.SymbolInfoBase symbol = arg.Args as Puzzle.Predefine.Domains.SymbolInfoBase;
                    if (symbol != default(Puzzle.Predefine.Domains.SymbolInfoBase)) {
                        commonLogs.Debug(this, "[OnChangeSymbol] " + symbol.Symbol);
                        isResetData = false;
                        ApplySymbol(symbol);
                    }
                }
            }
            catch (Exception ex) {
                commonLogs.Error(this, ex);
            }
        }
        
        /// <summary>
        /// Publishes an account-apply event tagged with this widget and its channel. The
        /// TradingAccount passed in is attached as is, even when it is null. Callers in this class
        /// pass either m_tradingAccount or LastTradingAccount.
        /// </summary>
        private void ApplyAccount(Puzzle.Predefine.Domains.Services.Order.TradingAccount tradingAccount) {
            var applyEvent = new Puzzle.Predefine.Domains.AccountApplyEventPlatformArgs(this, this.channel);
            applyEvent.TradingAccount = tradingAccount;
            eventPlatform.Publish(applyEvent);
        }
    }
}
