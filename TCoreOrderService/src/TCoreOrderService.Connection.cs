/*
 * Keeps the trading connection and its account list in step with the TCore trade API. Connect
 * retries the API handshake until it succeeds or stops the app, and TradeAPI_OnCommandMsg reacts
 * to the API's status messages by setting _isConnected, raising OnInitialized and subscribing
 * topics. UpdateTradingAccount merges a fresh account list into _singleExchangeAccounts and into
 * the four-level broker, account, exchange and symbol-type map, and reports which accounts dropped
 * out. FireAccountUpdate runs as an endless worker loop that raises OnAccountUpdate each time
 * bFireAccountUpdate is set.
 */
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using I4Framework;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Linq;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        protected void Connect(CTCTradeAPIEx tradeApi)
        {
            // Host, session type and system name come from app-wide stored data; a session type of
            // "SIM" appends "_SIM" to the system name sent to the API.
            var tchostip = Func.GetAppGlobalPermanentData(GET_TCHOSTADDRESS, ".").ToString();
            var sessionType = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
            var systemname = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "").ToString();
            if (sessionType == "SIM")
            {
                systemname += "_SIM";
            }
            // When RSA decryption yields an empty result, the stored key itself is passed to
            // Connect.
            var decodeKey = Util.RSADecrypt(Prop.AppServiceKey);
            if (string.IsNullOrEmpty(decodeKey))
            {
                decodeKey = Prop.AppServiceKey;
            }
            int tradeResult = 0;
            int tryCount = 1;
            // A result of zero or below counts as failure, so the loop runs until Connect returns
            // a positive value or the retry limit ends it.
            while (tradeResult <= 0)
            {
                _logManager.Info($"[{_shortID}] TCoreOrderService Connect[{tchostip},{systemname},{0}] count[{tryCount}]");
                tradeResult = tradeApi.Connect(
                   tchostip,
                   systemname,
                   decodeKey,
                   0); //Connect 固定使用 0 

                _logManager.Info($"[{_shortID}] TCoreOrderService Connect[{tchostip},{systemname},{0}] result[{tradeResult}]");

                if (tradeResult <= 0)
                {
                    tryCount++;
                    // tryCount starts at 1 and rises after each failure, so the 30th failed
                    // attempt makes it 31 and triggers the dialog; with 200 ms between tries that
                    // is about 6 seconds of retrying.
                    if (tryCount > 30)
                    {
                        _logManager.Info($"[{_shortID}] TCoreOrderService Connect[{tchostip},{systemname},{0}] show system error message");
                        // The dialog is posted to the WPF dispatcher because it must be created on
                        // the UI thread; this method only queues it and then leaves the loop at
                        // once.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(delegate ()
                            {
                                DialogWindow win = new DialogWindow(false)
                                {
                                    Topmost = true,
                                    Owner = System.Windows.Application.Current.MainWindow,
                                    btn_no = { Visibility = System.Windows.Visibility.Collapsed },
                                    txtBlock1 = { Text = Func.GetResource("TCoreOrderSevice.Dialog.SystemError", "系统错误，请重新启动 APP").ToString() },
                                };
                                win.ShowDialog();
                                // Exit runs only after the modal dialog closes, ending the whole
                                // process with code -999.
                                System.Environment.Exit(-999);
                            }
                            ));
                        break;
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }
        }
        protected void TradeAPI_OnCommandMsg(int msgType, int msgCode, string msgContent)
        {
            _logManager.Info($"[{_shortID}] TCoreOrderService TradeAPI_OnCommandMsg[{msgType},{msgCode},{msgContent}] ");
            // Type 1 is an error report and is only logged.
            if (msgType == 1)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService Error[{msgContent}]");
                return;
            }

            if (msgType == 2)
            {
                switch (msgCode)
                {
                    case 0:
                        _logManager.Info($"[{_shortID}] TCoreOrderService Disconnected");
                        // Code 0 clears the connection flag; no event is raised for the loss.
                        _isConnected = false;
                        break;
                    case 1:
                        _logManager.Info($"[{_shortID}] TCoreOrderService Connected");
                        // The flag is set before OnInitialized fires, so handlers already see the
                        // service as connected.
                        _isConnected = true;
                        OnInitialized?.Invoke(true);

                        // Topics are subscribed again on every type 2, code 1 message.
                        foreach (string strTopicName in TCoreTopicName.Subscirbe.AllSubTopicName)
                        {
                            _tradeApi.TopicSub(strTopicName);
                        }

                        // One more topic is subscribed by name beyond the shared topic list.
                        _tradeApi.TopicSub("PAPER.TRADE.RESET.POSITION");
                        break;
                    default :
                        break;
                }
                return;
            }

            // Type 4 and every other type end here with nothing done beyond the first log line.
            if (msgType == 4)
            {
                return;
            }

        }


        /// <summary>
        /// 更新交易帳戶
        /// </summary>
        /// <param name="newAccounts">新交易帳號</param>
        /// <param name="tradeApi">交易API</param>
        /// <param name="lstExistAccounts">[Output]已不在交易帳戶名單</param>
        /// <returns>是否有更新 True=有更新;False=無更新</returns>
        protected bool UpdateTradingAccount(List<TradingAccount> newAccounts, CTCTradeAPIEx tradeApi, List<TradingAccount> lstExistAccounts, Boolean bIsGroupAcct = false)
        {
            bool bReturnValue = false;

            try
            {
                // Group mode prunes only entries whose AccountGroupType is MultiExchanges and
                // leaves single-exchange entries in place; otherwise the whole map is cleared and
                // rebuilt below.
                if (bIsGroupAcct)
                {
                    // Keys are gathered in side lists and removed after each loop, because
                    // removing from a Dictionary while enumerating it throws
                    // InvalidOperationException.
                    List<string> ToBeRemoved = new List<string>();
                    foreach (string broker in _brokerid_accountid_orderexchange_symboltype_map.Keys)
                    {
                        var accounts = _brokerid_accountid_orderexchange_symboltype_map[broker];
                        List<string> ToBeRemoved2 = new List<string>();
                        foreach (string account in accounts.Keys)
                        {
                            List<string> ToBeRemoved3 = new List<string>();
                            var exchanges = accounts[account];
                            foreach (string exchange in exchanges.Keys)
                            {
                                List<SymbolType> symbolTypes = new List<SymbolType>();
                                var symbolType = exchanges[exchange];
                                foreach (SymbolType type in symbolType.Keys)
                                {
                                    if (symbolType[type].AccountGroupType == AccountGroupType.MultiExchanges)
                                    {
                                        symbolTypes.Add(type);
                                    }
                                }
                                foreach (SymbolType type in symbolTypes)
                                {
                                    symbolType.Remove(type);
                                }
                                symbolTypes.Clear();
                                // Emptied levels are dropped bottom-up: a symbol-type table with
                                // no entries removes its exchange, an empty exchange table removes
                                // its account, and an empty account table removes its broker.
                                if (symbolType.Count <= 0)
                                {
                                    ToBeRemoved3.Add(exchange);
                                }
                            }
                            foreach (string exchange in ToBeRemoved3)
                            {
                                exchanges.Remove(exchange);
                            }
                            ToBeRemoved3.Clear();

                            if (exchanges.Count <= 0)
                            {
                                ToBeRemoved2.Add(account);
                            }
                        }
                        foreach (string account in ToBeRemoved2)
                        {
                            accounts.Remove(account);
                        }
                        ToBeRemoved2.Clear();

                        if (accounts.Count <= 0)
                        {
                            ToBeRemoved.Add(broker);
                        }
                    }
                    foreach (string broker in ToBeRemoved)
                    {
                        _brokerid_accountid_orderexchange_symboltype_map.Remove(broker);
                    }
                    ToBeRemoved.Clear();
                }
                else
                {
                    _brokerid_accountid_orderexchange_symboltype_map.Clear();
                }

                // All edits go to a copy, and _singleExchangeAccounts is replaced only at the end,
                // so on an exception the old list is kept, though any map edits already made stay
                // in place.
                var accountsCopy = new Dictionary<string, TradingAccount>(_singleExchangeAccounts);

                // copy 老名單 Key值 -- 如果名單內還有Key值代表交易帳戶已不存在 -- 要拿出來
                var existAccounts = new HashSet<string>(_singleExchangeAccounts.Keys.ToList());

                foreach (var account in newAccounts)
                {
                    // The key comes from ToString, so two accounts that print the same text share
                    // one entry; a repeated key in newAccounts goes through the update path the
                    // second time.
                    string Key = account.ToString();

                    // 存在該筆交易帳號 從 copy Key值名單中移除 -- 代表還沒被移除
                    if (existAccounts.Contains(Key))
                    {
                        existAccounts.Remove(Key);
                    }

                    // 如果存在代表要更新 如果沒有則是新加
                    if (accountsCopy.ContainsKey(Key))
                    {
                        // 更新帳戶
                        if (accountsCopy[Key].update(account))
                        {
                            // update reports whether anything changed; an unchanged account leaves
                            // the return value as it was.
                            bReturnValue = true;
                        }
                    }
                    else
                    {
                        // New keys are added to the list; every account, new or updated, is
                        // entered in the map below.
                        accountsCopy.Add(Key, account);
                        bReturnValue = true;
                    }

                        // Each account, new or updated, gets its broker, account and exchange
                        // levels created when they are missing.
                        if (!_brokerid_accountid_orderexchange_symboltype_map.ContainsKey(account.BrokerId))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map.Add(account.BrokerId, new Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>());
                        }

                        if (!_brokerid_accountid_orderexchange_symboltype_map[account.BrokerId].ContainsKey(account.AccountId))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map[account.BrokerId].Add(account.AccountId, new Dictionary<string, Dictionary<SymbolType, TradingAccount>>());
                        }

                        if (!_brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId].ContainsKey(account.OrderExchange))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId].Add(account.OrderExchange, new Dictionary<SymbolType, TradingAccount>());
                        }

                        foreach (SymbolType symboltype in account.SymbolTypeHashSet)
                        {
                            if(!_brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId][account.OrderExchange].ContainsKey(symboltype))
                            {
                                // The stored value is the instance kept in accountsCopy, which for
                                // an existing key is the old object passed to update, not the
                                // incoming one; a symbol type already present keeps the account
                                // that claimed it first.
                                _brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId][account.OrderExchange].Add(symboltype, accountsCopy[Key]);
                            }
                        }

                }

                // 還沒被移除 代表該筆交易帳戶已經不存在了 -- 拿出來要回傳
                foreach (string key in existAccounts)
                {
                    // Every leftover key comes from the old list, so it is still in accountsCopy.
                    TradingAccount account = accountsCopy[key];
                    // A missing account is dropped only when its group type matches the mode: in
                    // group mode a leftover SingleExchange account is kept, and outside it a
                    // leftover MultiExchanges account is kept.
                    if ((bIsGroupAcct && account.AccountGroupType == AccountGroupType.MultiExchanges)
                        || (!bIsGroupAcct && account.AccountGroupType == AccountGroupType.SingleExchange))
                    {
                        lstExistAccounts.Add(account);
                        accountsCopy.Remove(key);
                        _logManager.Debug(this, "[UpdateTradingAccount] accounts Remove " + key);
                        bReturnValue = true;
                    }
                }
                
                // 更新交易帳戶名單
                _singleExchangeAccounts = accountsCopy;
                
            }
            catch (Exception e)
            {
                if(bIsGroupAcct)
                    _logManager.Error($"[{_shortID}] TCoreOrderService UpdateTradingGropuAccount exception {e.ToString()}");
                else
                    _logManager.Error($"[{_shortID}] TCoreOrderService UpdateTradingAccount exception {e.ToString()}");
                // On failure the caller sees false, as if nothing had changed, even when part of
                // the work had already been done.
                bReturnValue = false;
            }


            return bReturnValue;
        }

        public void FireAccountUpdate()
        {
            // The loop never returns, so this method has to run on its own thread.
            while (true)
            {
                // SpinUntil holds the thread until another thread sets bFireAccountUpdate.
                System.Threading.SpinWait.SpinUntil(() => bFireAccountUpdate);

                // The 200 ms pause comes before the flag is cleared, so further requests during
                // the pause merge into this one round.
                System.Threading.Thread.Sleep(200);

                bFireAccountUpdate = false;

                // With no subscriber the flag is still cleared and the request is dropped.
                if (OnAccountUpdate != null)
                {
                    OnAccountUpdate();
                    System.Threading.Thread.Sleep(100);
                    // Positions are queried 100 ms after the account event, with empty strings and
                    // a null argument.
                    QueryPosition("", "", "", null, "");
                }
            }
        }
    }
}
