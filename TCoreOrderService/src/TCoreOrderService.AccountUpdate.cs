/*
 * Turns each account notification from the trade API into local state changes, dispatching on the
 * numeric type. Account-list refreshes (types 1 and 31) rebuild _accounts under the _AccountLock
 * writer lock. After the lock is released they drop cached update IDs and reports and clear
 * positions, then feed remove and update commands to _orderWorkSet, keyed by "broker-account".
 * Position notifications (7, 8, 11, 14 and 33 to 36) record the latest count per "type^mask" key,
 * queue that key and resume a worker thread, so the heavy queries run elsewhere. Report
 * notifications (21, 32, 12, 15) read count rows by index with GetAccountData, convert their times
 * to local time and store each row, and most of them also feed it to listeners; types 5 and 9 are
 * passed to OnMarginUpdate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

using Prism.Events;
using Prism.Regions;

using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;

using CommonServiceLocator;

using Newtonsoft.Json;

using TCoreAPI;
using I4Framework;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Takes a notification type, an account mask and a count, and returns nothing: every case
        /// reads or writes shared fields of the class. For report types, accountMask is used
        /// directly as the key of the per-account report caches, which the account refresh clears
        /// by "broker-account", and count is the number of rows to read by index from 0 to count -
        /// 1. For account-list types the mask is only handed on to FetchTradingAccount. For closed
        /// positions a negative count carries a status code instead of a row count.
        /// </summary>
        public void TradeAPI_OnAccountUpdate(int type, string accountMask, int count)
        {
            // A type that matches no case falls through the switch and is ignored without a log
            // entry.
            switch (type)
            {
                #region OnUpdateAccount
                case 1: //adiOnUpdateAccount
                    _logManager.Info(String.Format("[{0}] TCoreOrderService TradeAPI_OnAccountUpdate[{1},{2},{3}] ", _shortID, type, accountMask, count));
                    // Position log strings are cleared on every account refresh, so logging starts
                    // again from the new account list.
                    dict_rt_position_log_string.Clear();
                    dict_q_position_log_string.Clear();
                    dict_z_position_log_string.Clear();
                    // With no API object nothing is rebuilt and PortfolioUpdate is not called,
                    // although the three position-log dictionaries above have already been
                    // cleared.
                    if (_tradeApi != null)
                    {
                        // Starts false, so an exception anywhere before UpdateTradingAccount
                        // returns keeps it false, and the update commands at the end of this
                        // branch are then not queued.
                        bool fetch_trading_account_ok = false;

                        // Used as a set of the "broker-account" keys that were present before this
                        // refresh; the stored value is the key again and is never read.
                        Dictionary<string, string> dicAccValid = new Dictionary<string, string>();
                        // dicAccUptCmd holds commands only for accounts that are new in this
                        // reply. dicAccUptSimCmd below holds one command for every account that
                        // UpdateTradingAccount put in listTradingAccount, so one account can
                        // appear in both.
                        Dictionary<string, AccountUpdateCommand> dicAccUptCmd = new Dictionary<string, AccountUpdateCommand>();
                        Dictionary<string, AccountUpdateCommand> dicAccUptSimCmd = new Dictionary<string, AccountUpdateCommand>();
                        try
                        {
                            // Declared outside the locked section so the cleanup loop after the
                            // lock release can read it. If the locked section throws before
                            // UpdateTradingAccount fills it, it stays empty, and no account gets
                            // its caches cleared or remove commands fed.
                            List<TradingAccount> listTradingAccount = new List<TradingAccount>();

                            // The writer lock waits forever. It is released after the inner catch,
                            // so an exception while rebuilding the list is logged and the lock is
                            // still released.
                            _AccountLock.AcquireWriterLock(-1);
                            try
                            {
                                // 先清空已存在的清單
                                List<string> listDelAccountKeys = new List<string>();
                                // Keys are collected first and removed in a second pass, because
                                // removing from the dictionary while enumerating its Keys throws.
                                foreach (string accKey in _accounts.Keys)
                                {
                                    // Only Normal accounts are dropped here, so Group accounts
                                    // survive until their own update arrives.
                                    if (_accounts[accKey].AccountGroupType == AccountGroupType.Normal)
                                    {
                                        listDelAccountKeys.Add(accKey);
                                    }
                                }
                                foreach (string accKey in listDelAccountKeys)
                                {
                                    // The key is rebuilt from the stored account's BrokerId and
                                    // AccountId in the same "broker-account" form that new rows
                                    // use below, so the ContainsKey test on new keys compares keys
                                    // of the same form.
                                    string oldkey = String.Format("{0}-{1}", _accounts[accKey].BrokerId, _accounts[accKey].AccountId);
                                    // dicAccValid remembers every account that existed before this
                                    // refresh, so only accounts that are new now get an
                                    // AccountUpdateCommand below.
                                    dicAccValid.Add(oldkey, oldkey);
                                    // From here until the loop below re-adds them, _accounts holds
                                    // only Group entries. If reading a row below throws, the
                                    // normal accounts not yet re-added stay absent until the next
                                    // type 1 notification.
                                    _accounts.Remove(accKey);
                                }

                                // Keeps the filled ADIAccount objects in the order of their API
                                // index; this list, not _accounts, is what FetchTradingAccount
                                // receives below.
                                var items = new List<TCTradeWrapperAPILib.ADIAccount>();
                                // A count of 0 skips the loop, so every normal account has been
                                // removed and none is re-added, and FetchTradingAccount then gets
                                // an empty item list.
                                for (int i = 0; i < count; i++)
                                {
                                    TCTradeWrapperAPILib.ADIAccount item = GetAccountItem();
                                    // The empty mask asks for the unscoped account list, and index
                                    // i picks the row that is written into the object from
                                    // GetAccountItem.
                                    _tradeApi.GetAccountData(type, i, "", item);

                                    // 提供給Widget做登入判斷用的key
                                    string key = String.Format("{0}-{1}", item.BrokerID, item.Account);
                                    string profileAgreements = item.GetStringItem("Agreements");

                                    string BrokerGroup = item.GetStringItem("BrokerGroup");
                                    // With no BrokerGroup from the API, the broker ID stands in,
                                    // and dict_brokerGroup then maps "broker-account" to itself.
                                    if (string.IsNullOrEmpty(BrokerGroup))
                                    {
                                        BrokerGroup = item.BrokerID;
                                    }
                                    // The map gets an entry for every row, keyed by the real
                                    // broker ID. For example, broker "B1" with BrokerGroup "G" and
                                    // account "A9" maps "B1-A9" to "G-A9"; with an empty
                                    // BrokerGroup the value is "B1-A9" as well. Entries are
                                    // overwritten but never removed here, so an account dropped
                                    // from the list keeps its old mapping.
                                    dict_brokerGroup[item.BrokerID + "-" + item.Account] = BrokerGroup + "-" + item.Account;

                                    // AccountGroupType is set to Normal, which is exactly what the
                                    // removal loop at the start of the next type 1 refresh looks
                                    // for. These entries are therefore replaced on every refresh,
                                    // while Group entries are left alone.
                                    TradingAccount trdAcc = new TradingAccount()
                                    {
                                        AccountId = item.Account,
                                        AccountName = item.AccountName,
                                        AccountType = item.AccountType,
                                        BrokerId = item.BrokerID,
                                        BrokerGroup = BrokerGroup,
                                        BrokerName = item.BrokerName,
                                        DisplayAccountType = GetAccountDisplayType(item),
                                        LoginId = item.LoginID,
                                        OrderExchange = item.OrderExchange,
                                        AccountGroupType = AccountGroupType.Normal,
                                        MarginStyleType = item.GetStringItem("MarginStyleType"),
                                        Agreements = profileAgreements,
                                        AccNeedCheckSignDoc = item.GetStringItem("AccNeedCheckSignDoc"),
                                        AccEnableTouchOrder = item.GetStringItem("AccEnableTouchOrder")
                                    };

                                    // The indexer overwrites, so if the reply lists the same
                                    // broker-account twice, the later row wins in _accounts while
                                    // both rows stay in items.
                                    _accounts[key] = trdAcc;

                                    // In the TW build, each account sends its ID, name, user name
                                    // and (when it contains '-') the part after the first '-', so
                                    // any of them can be typed on the keypad to pick the account.
                                    if (VersionType == "TW")
                                    {
                                        //TW TelephoneTrading鍵盤輸入
                                        Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, item.Account, "I4_UpdateAccountID"); //根據輸入數字顯示帳號
                                        Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, item.AccountName, "I4_UpdateAccountID");//根據輸入數字顯示 帳號名字備註
                                        Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, item.UserName, "I4_UpdateAccountID");//根據輸入數字顯示 帳號實際人名
                                        // IndexOf > 0 skips an account that starts with '-', and
                                        // Split keeps only the segment between the first and
                                        // second '-'. For example, "12-345-6" sends "345", and
                                        // "12-345" sends "345" too.
                                        if (item.Account.IndexOf("-") > 0) { Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, item.Account.Split('-')[1], "I4_UpdateAccountID"); } //根據輸入數字顯示 帳號的右值
                                    }

                                    // The account ID is masked with TCoreAPI.Util.MaskID before it
                                    // goes to the debug log; the other fields are logged as they
                                    // were read.
                                    _logManager.Debug(this, "[TradeAPI_OnAccountUpdate] BrokerID=" + item.BrokerID + " Account=" + TCoreAPI.Util.MaskID(item.Account) + " AccountType=" + item.AccountType + " OrderExchange=" + item.OrderExchange + " MarginStyleType=" + item.GetStringItem("MarginStyleType") + " Agreements=" + profileAgreements + " AccNeedCheckSignDoc=" + item.GetStringItem("AccNeedCheckSignDoc") + " AccEnableTouchOrder=" + item.GetStringItem("AccEnableTouchOrder"));

                                    // Sub-account entries are split here, but nothing is kept from
                                    // them for normal accounts.
                                    int subCnt = item.GetSubAccountCount();
                                    for (int j = 0; j < subCnt; j++)
                                    {
                                        string[] strs = item.GetSubAccountData(j).Split(':');
                                        if (strs.Length > 1)
                                        {
                                            string subBrokerId = strs[0];
                                            string subAccId = strs[1];
                                        }
                                    }

                                    // Added right after the account is stored, so items and
                                    // _accounts receive the same rows in the same pass.
                                    items.Add(item);

                                    // Only accounts absent before this refresh are queued for a
                                    // full account update; ones that existed before are not queued
                                    // again.
                                    if (!dicAccValid.ContainsKey(key))
                                    {
                                        AccountUpdateCommand command = new AccountUpdateCommand()
                                        {
                                            BrokerID = item.BrokerID,
                                            AccountID = item.Account
                                        };
                                        // With the indexer, a broker-account repeated in one reply
                                        // still leaves a single command. Accounts known before the
                                        // refresh get no command here.
                                        dicAccUptCmd[key] = command;
                                    }
                                }

                                // FetchTradingAccount and UpdateTradingAccount run inside the
                                // writer lock, so readers of _accounts never see a half-built
                                // list. listTradingAccount is filled with the accounts processed
                                // below.
                                List<TradingAccount> tradingAccounts = FetchTradingAccount(type, accountMask, count, items, false);
                                // The false flag here and in FetchTradingAccount just above marks
                                // the normal-account path; the group branch passes true to both
                                // calls. The boolean result is the only gate for the update
                                // commands queued after the lock is released.
                                fetch_trading_account_ok = UpdateTradingAccount(tradingAccounts, _tradeApi, listTradingAccount, false);
                            }
                            catch (Exception e) { _logManager.Error(this, e); }

                            _AccountLock.ReleaseWriterLock();

                            // For each refreshed account, cached update IDs are dropped so the
                            // next position notification never matches a stale ID and always
                            // triggers a query.
                            foreach (TradingAccount account in listTradingAccount)
                            {
                                //移除報價快速異動更新暫存key
                                List<string> lstDict_RT = _dctRtUpdID.Keys.ToList();
                                // The keys are copied to a list first, so entries can be removed
                                // while the snapshot is walked; keys that another thread adds
                                // during the loop are not seen.
                                foreach (string item in lstDict_RT)
                                {
                                    // The match is a substring test on "broker-account" inside
                                    // keys shaped like "type^mask".
                                    if (item.Contains(account.BrokerId + "-" + account.AccountId))
                                    {
                                        string temp = "";
                                        _dctRtUpdID.TryRemove(item, out temp);
                                    }
                                }

                                // The stored Greeks IDs are cleared with the same
                                // snapshot-and-remove pattern. A TryRemove that returns false
                                // because the key is already gone is simply ignored.
                                List<string> lstDict_Greeks = _dctGreeksUpdID.Keys.ToList();
                                foreach (string item in lstDict_Greeks)
                                {
                                    if (item.Contains(account.BrokerId + "-" + account.AccountId))
                                    {
                                        string temp = "";
                                        _dctGreeksUpdID.TryRemove(item, out temp);
                                    }
                                }

                                // The position-key map is cleared by the same substring test on
                                // the account key, so after this pass and the next one no
                                // position-key entry containing "broker-account" is left.
                                List<string> lstDict_PosRt1 = _dctPosKeyToRtUpdID.Keys.ToList();
                                foreach (string item in lstDict_PosRt1)
                                {
                                    if (item.Contains(account.BrokerId + "-" + account.AccountId))
                                    {
                                        string temp = "";
                                        _dctPosKeyToRtUpdID.TryRemove(item, out temp);
                                    }
                                }

                                List<string> lstDict_PosGreeks1 = _dctPosKeyToGreeksUpdID.Keys.ToList();
                                foreach (string item in lstDict_PosGreeks1)
                                {
                                    if (item.Contains(account.BrokerId + "-" + account.AccountId))
                                    {
                                        string temp = "";
                                        _dctPosKeyToGreeksUpdID.TryRemove(item, out temp);
                                    }
                                }


                                // The simulated-key maps are cleared the same way, so the
                                // account's simulated positions also lose their stored Rt and
                                // Greeks IDs.
                                List<string> lstDict_RT_Sim = _dctSimKeyToRtUpdID.Keys.ToList();
                                foreach (string item in lstDict_RT_Sim)
                                {
                                    if (item.Contains(account.BrokerId + "-" + account.AccountId))
                                    {
                                        string temp = "";
                                        _dctSimKeyToRtUpdID.TryRemove(item, out temp);
                                    }
                                }

                                List<string> lstDict_Greeks_Sim = _dctSimKeyToGreeksUpdID.Keys.ToList();
                                foreach (string item in lstDict_Greeks_Sim)
                                {
                                    if (item.Contains(account.BrokerId + "-" + account.AccountId))
                                    {
                                        string temp = "";
                                        _dctSimKeyToGreeksUpdID.TryRemove(item, out temp);
                                    }
                                }

                                // 更新成交回報與平倉資料
                                List<ExerciseData> list_old_ExerciseData;
                                // Cached exercise, combination, closed-position, lock and monitor
                                // reports for the account are discarded; the next query rebuilds
                                // them.
                                _exerciseDatas.TryRemove(account.BrokerId + "-" + account.AccountId, out list_old_ExerciseData);
                                List<CombReportData> list_old_CombReportData;
                                // TryRemove on a key that was never stored just returns false, so
                                // an account with no cached report of a given kind is passed over
                                // without error.
                                _combReportDatas.TryRemove(account.BrokerId + "-" + account.AccountId, out list_old_CombReportData);
                                List<ClosedPositionData> list_old_ClosedPositionData;
                                _closedPositionDatas.TryRemove(account.BrokerId + "-" + account.AccountId, out list_old_ClosedPositionData);
                                List<LockReportData> list_old_LockReportData;
                                _lockReportDatas.TryRemove(account.BrokerId + "-" + account.AccountId, out list_old_LockReportData);
                                List<ReportMonitorData> list_old_ReportMonitorData;
                                _reportMonitorDatas.TryRemove(account.BrokerId + "-" + account.AccountId, out list_old_ReportMonitorData);
                                List<ReportMonitorAlert> list_old_ReportMonitorAlert;
                                _reportMonitorAlerts.TryRemove(account.BrokerId + "-" + account.AccountId, out list_old_ReportMonitorAlert);

                                //清單移除掉下線Broker Id部位
                                RemoveAccountPositionsCommand command1 = new RemoveAccountPositionsCommand()
                                {
                                    BrokerID = account.BrokerId,
                                    AccountID = account.AccountId,
                                    Exchange = account.OrderExchange
                                };
                                // Positions are removed locally at once and the same command is
                                // also queued on the work set under the account key, so consumers
                                // clear their copies in order with later updates.
                                RemovePositions(command1);
                                // Both remove commands and the later update command for this
                                // account use this same "broker-account" key on the work set.
                                string key1 = string.Format("{0}-{1}", account.BrokerId, account.AccountId);
                                //直接在這裡就清空這個Broker ID 所有部位
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key1,
                                    Value = command1
                                });

                                //清單移除掉下線Broker Id組合部位
                                RemoveAccountCombPositionsCommand command2 = new RemoveAccountCombPositionsCommand()
                                {
                                    BrokerID = account.BrokerId,
                                    AccountID = account.AccountId,
                                    Exchange = account.OrderExchange
                                };
                                // Combination positions are cleared the same way as plain
                                // positions.
                                RemoveCombPositions(command2);
                                // Built the same way as key1, so both remove commands go out under
                                // one key.
                                string key2 = string.Format("{0}-{1}", account.BrokerId, account.AccountId);
                                //直接在這裡就清空這個Broker ID 所有部位
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key2,
                                    Value = command2
                                });


                                // A dictionary keyed by "broker-account" makes sure each account
                                // gets only one simulated update command, even if it appears twice
                                // in the list.
                                if (!dicAccUptSimCmd.ContainsKey(key1))
                                {
                                    AccountUpdateCommand command = new AccountUpdateCommand()
                                    {
                                        BrokerID = account.BrokerId,
                                        AccountID = account.AccountId
                                    };
                                    // This Add cannot throw, because the ContainsKey test just
                                    // above rules out a duplicate.
                                    dicAccUptSimCmd.Add(key1, command);
                                }
                            }

                        }
                        catch (Exception e) { _logManager.Error(this, e); }

                        // Update commands are queued only when UpdateTradingAccount reported
                        // success. The remove commands above are queued regardless, so a failed
                        // fetch leaves positions cleared without a refill.
                        if (fetch_trading_account_ok)
                        {
                            // Commands for existing accounts go first, then commands for new
                            // accounts; both are keyed by "broker-account".
                            foreach (string key in dicAccUptSimCmd.Keys)
                            {
                                // Suppose accounts "B1-A1" (known before) and "B1-A2" (new) both
                                // came back in listTradingAccount. This loop feeds an update for
                                // both, and the next loop feeds a second update for "B1-A2" under
                                // the same key.
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key,
                                    Value = dicAccUptSimCmd[key]
                                });
                            }

                            foreach (string key in dicAccUptCmd.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key,
                                    Value = dicAccUptCmd[key]
                                });
                            }
                        }
                        // The portfolio is refreshed even when fetching the accounts failed.
                        PortfolioUpdate();
                    }
                    break;

                case 31: //adiOnUpdateGroupAccount

                    // Group accounts are handled only when the TradeAccountGroup widget permission
                    // is exactly "1"; any other value ignores the notification.
                    if (_gobalSetting.GetWidgetPermission("TradeAccountGroup") != "1")
                    {
                        // Leaving here skips the whole group refresh, including the writer lock,
                        // so no Group entry is added or removed.
                        break;
                    }

                    if (_tradeApi != null)
                    {
                        // As in the normal branch, this stays false unless UpdateTradingAccount
                        // returns true, and that is the only way the group update commands get
                        // fed.
                        bool fetch_trading_account_ok = false;

                        Dictionary<string, string> dicAccValid = new Dictionary<string, string>();
                        Dictionary<string, AccountUpdateCommand> dicAccUptCmd = new Dictionary<string, AccountUpdateCommand>();
                        Dictionary<string, AccountUpdateCommand> dicAccUptSimCmd = new Dictionary<string, AccountUpdateCommand>();
                        try
                        {
                            List<TradingAccount> listTradingAccount = new List<TradingAccount>();

                            // This is the same _AccountLock as in the type 1 branch, so a normal
                            // refresh and a group refresh never rebuild _accounts at the same
                            // time. It waits without a timeout.
                            _AccountLock.AcquireWriterLock(-1);
                            try
                            {
                                // 先清空已存在的清單
                                List<string> listDelAccountKeys = new List<string>();
                                foreach (string accKey in _accounts.Keys)
                                {
                                    // Only Group entries are removed. Normal accounts stay in
                                    // _accounts so sub-account names can be looked up below.
                                    if (_accounts[accKey].AccountGroupType == AccountGroupType.Group)
                                    {
                                        listDelAccountKeys.Add(accKey);
                                    }
                                }
                                foreach (string accKey in listDelAccountKeys)
                                {
                                    // Built from the stored account fields, like oldkey in the
                                    // normal branch, so the new-account test below uses the same
                                    // key form.
                                    string oldkey = String.Format("{0}-{1}", _accounts[accKey].BrokerId, _accounts[accKey].AccountId);
                                    // Add throws if two old entries share the same broker-account
                                    // pair. That exception is caught by the outer catch after the
                                    // lock is released, and nothing is queued.
                                    dicAccValid.Add(oldkey, oldkey);
                                    // Because the old Group entries are removed before the reply
                                    // is read, a group that is missing from the new reply is gone
                                    // from _accounts afterwards.
                                    _accounts.Remove(accKey);
                                }
                                listDelAccountKeys.Clear();

                                var items = new List<TCTradeWrapperAPILib.ADIAccount>();
                                for (int i = 0; i < count; i++)
                                {
                                    #region 取出個別帳號資訊           
                                    TCTradeWrapperAPILib.ADIAccount item = GetAccountItem();

                                    // Group rows are read with the same pattern of type number,
                                    // index and empty mask as normal rows.
                                    _tradeApi.GetAccountData(type, i, "", item);
                                    // 提供給Widget做登入判斷用的key
                                    string key = String.Format("{0}-{1}", item.BrokerID, item.Account);
                                    string profileAgreements = item.GetStringItem("Agreements"); //合格投資人註記AGRMT

                                    // Group accounts get no BrokerGroup, no MarginStyleType and no
                                    // dict_brokerGroup entry. They are marked Group, so the next
                                    // type 1 refresh keeps them and the next type 31 refresh
                                    // replaces them.
                                    TradingAccount trdAcc = new TradingAccount()
                                    {
                                        AccountId = item.Account,
                                        AccountName = item.AccountName,
                                        AccountType = item.AccountType,
                                        BrokerId = item.BrokerID,
                                        BrokerName = item.BrokerName,
                                        DisplayAccountType = GetAccountDisplayType(item),
                                        LoginId = item.LoginID,
                                        OrderExchange = item.OrderExchange,
                                        AccountGroupType = AccountGroupType.Group,
                                        Agreements = profileAgreements,
                                        AccNeedCheckSignDoc = item.GetStringItem("AccNeedCheckSignDoc"),
                                        AccEnableTouchOrder = item.GetStringItem("AccEnableTouchOrder")
                                    };
                                    _logManager.Debug(this, "[TradeAPI_OnAccountUpdate] (Group) BrokerID=" + item.BrokerID + " Account=" + item.Account + " AccountType=" + item.AccountType + " OrderExchange=" + item.OrderExchange + " Agreements=" + profileAgreements + " AccNeedCheckSignDoc=" + item.GetStringItem("AccNeedCheckSignDoc") + " AccEnableTouchOrder=" + item.GetStringItem("AccEnableTouchOrder"));

                                    string grpAcctOrdType = item.GetStringItem("GrpAcctOrdType");
                                    // An unknown or empty GrpAcctOrdType code falls back to
                                    // MultiAcc.
                                    switch (grpAcctOrdType)
                                    {
                                        case "10":
                                            // AryAcc：陣列帳號集，行情內容直接計算總和
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.AryAcc;
                                            break;
                                        case "11":
                                            // MultiAcc：多重帳號集，不計算行情內容，下單作模擬複製多帳號下單
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.MultiAcc;
                                            break;
                                        case "21":
                                            // FundAllotAcc：資金配置帳號集，依配置權重計算比例，下單作資金重配動作
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.FundAllotAcc;
                                            break;
                                        case "22":
                                            // UseCreditAcc：個別使用額度帳號集，各自計算行情內容，下單時各自須有足夠庫存額度下單
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.UseCreditAcc;
                                            break;
                                        case "23":
                                            // SegCreditAcc：區格額度帳號集，行情內容直接計算為共用的總和，下單時共用額度就會扣除後不足就會造成無法下單
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.SegCreditAcc;
                                            break;
                                        case "24":
                                            // ControlFundAcc：控管資金配置帳號集，依配置權重計算比例，下單作資金重配動作，但一個子帳號無法足夠就會改由其他子帳號下單
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.ControlFundAcc;
                                            break;
                                        default:
                                            //預設 MultiAcc 複製下單
                                            trdAcc.GrpAcctOrdType = GrpAcctOrdTypeType.MultiAcc;
                                            break;
                                    }

                                    #region Multiple or Ratio
                                    // trdAcc was created with AccountGroupType.Group a few lines
                                    // above, so this block runs for every group row.
                                    if (trdAcc.AccountGroupType == AccountGroupType.Group)
                                    {
                                        // Each sub-account string is read by index. A group with
                                        // no sub-accounts keeps an empty SubAccounts list and
                                        // whatever MultiplierType the TradingAccount starts with.
                                        int subCnt = item.GetSubAccountCount();
                                        for (int j = 0; j < subCnt; j++)
                                        {
                                            // Each sub-account entry is
                                            // "broker:account:type:ratio[:offset]". At least four
                                            // fields are required, since index 3 is read
                                            // unconditionally; shorter data throws and aborts the
                                            // whole group refresh.
                                            string[] strs = item.GetSubAccountData(j).Split(':');
                                            // For example, "B1:A1:F:1.5:2" in a MultiAcc group
                                            // gives broker "B1", account "A1", type "F", ratio
                                            // 1.5, offset 2 and MultiplierType "2".
                                            string subBrokerId = strs[0];
                                            string subAccId = strs[1];
                                            string grpType = strs[2];
                                            // TryParse writes 0 when it fails, which is why the
                                            // fallback below sets the ratio back to 1.
                                            decimal multiplierRatio = decimal.One;
                                            // A ratio that does not parse is treated as 1.
                                            if (!decimal.TryParse(strs[3], out multiplierRatio))
                                            {
                                                multiplierRatio = decimal.One;
                                            }

                                            int strArrOffset = 0; //小數位Offset

                                            // The decimal offset from the fifth field is read only
                                            // for MultiAcc groups and is 0 otherwise.
                                            if (trdAcc.GrpAcctOrdType == GrpAcctOrdTypeType.MultiAcc)
                                            {
                                                if (strs.Length > 4)
                                                {
                                                    // A fifth field that does not parse leaves
                                                    // strArrOffset at 0, because TryParse writes 0 when
                                                    // it fails.
                                                    int.TryParse(strs[4], out strArrOffset);
                                                }
                                            }

                                            string stsMultiplierType = "1";
                                            // A ratio containing '.' marks the multiplier type as
                                            // "2", otherwise "1". For example, "1.5" gives type
                                            // "2" and "3" gives type "1".
                                            if (strs[3].Contains("."))
                                            { stsMultiplierType = "2"; }
                                            else
                                            { stsMultiplierType = "1"; }

                                            string accName = subAccId;
                                            // The display name comes from an already loaded
                                            // account with the same broker-account key. If there
                                            // is none, the account ID is shown.
                                            if (_accounts.TryGetValue(subBrokerId + "-" + subAccId, out TradingAccount tradingAccount))
                                            {
                                                // Names resolve only against entries still in
                                                // _accounts. At this point those are the normal
                                                // accounts from the last type 1 refresh plus the
                                                // group rows already stored earlier in this loop.
                                                accName = tradingAccount.AccountName;
                                            }

                                            // Each SubAccount copies the parsed values:
                                            // QtyOrMultiplier is the ratio, Accuracy is the
                                            // decimal offset, GrpAcctOrdType is the group's code
                                            // and MultiplierType is this entry's own type.
                                            SubAccount subAccount = new SubAccount();
                                            subAccount.BrokerId = subBrokerId;
                                            subAccount.AccountId = subAccId;
                                            subAccount.AccountName = accName;
                                            subAccount.AccountType = grpType;
                                            subAccount.QtyOrMultiplier = multiplierRatio;
                                            subAccount.Accuracy = strArrOffset;
                                            subAccount.GrpAcctOrdType = trdAcc.GrpAcctOrdType;
                                            subAccount.MultiplierType = stsMultiplierType;
                                            trdAcc.SubAccounts.Add(subAccount);
                                            // The group's MultiplierType is overwritten per
                                            // sub-account, so it ends up equal to the last
                                            // sub-account's type.
                                            trdAcc.MultiplierType = stsMultiplierType;
                                        }
                                    }
                                    #endregion

                                    // Group entries share the "broker-account" key space with
                                    // normal ones, so this indexer replaces any entry stored under
                                    // the same key, whatever its group type.
                                    _accounts[key] = trdAcc;
                                    items.Add(item);
                                    //有新的帳號，而尚未被check過，這邊就把它record進去
                                    if (!dicAccValid.ContainsKey(key))
                                    {
                                        AccountUpdateCommand command = new AccountUpdateCommand()
                                        {
                                            BrokerID = item.BrokerID,
                                            AccountID = item.Account
                                        };
                                        // Unlike the normal branch, Add throws if the API returns
                                        // the same broker-account twice.
                                        dicAccUptCmd.Add(key, command);
                                    }
                                    #endregion
                                }

                                // The true flag passed here and to UpdateTradingAccount marks the
                                // group path.
                                List<TradingAccount> tradingAccounts = FetchTradingAccount(type, accountMask, count, items, true);
                                fetch_trading_account_ok = UpdateTradingAccount(tradingAccounts, _tradeApi, listTradingAccount, true);

                            }
                            catch (Exception e) { _logManager.Error(this, e); }
                            _AccountLock.ReleaseWriterLock();


                            //先通知server，要連接上server的那一刻才能夠為此account提供部位資料
                            foreach (TradingAccount tradingAccount in listTradingAccount)
                            {
                                // Only the group's natural positions (PositionType 1) are cleared.
                                // Combination positions are not removed for group accounts.
                                RemoveAccountPositionsCommand command1 = new RemoveAccountPositionsCommand()
                                {
                                    BrokerID = tradingAccount.BrokerId,
                                    AccountID = tradingAccount.AccountId,
                                    Exchange = tradingAccount.OrderExchange,
                                    PositionType = 1 //群組帳號的自然部位
                                };
                                // Group accounts keep their update-ID and report caches here. Only
                                // their natural positions are removed locally, and the remove
                                // command is fed under the account key.
                                RemovePositions(command1);
                                // The key has the same "broker-account" form as in the normal
                                // branch, so group and normal commands for the same pair share a
                                // work-set key.
                                string key1 = string.Format("{0}-{1}", tradingAccount.BrokerId, tradingAccount.AccountId);

                                //直接在這裡就清空這個Broker ID 所有部位
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key1,
                                    Value = command1
                                });

                                // As in the normal branch, the dictionary keeps one update command
                                // per account even if listTradingAccount repeats it.
                                if (!dicAccUptSimCmd.ContainsKey(key1))
                                {
                                    AccountUpdateCommand command = new AccountUpdateCommand()
                                    {
                                        BrokerID = tradingAccount.BrokerId,
                                        AccountID = tradingAccount.AccountId,
                                    };
                                    dicAccUptSimCmd.Add(key1, command);
                                }
                            }


                        }
                        catch (Exception e) { _logManager.Error(this, e); }

                        // Update commands follow the same rule as in the normal branch: they are
                        // fed only when UpdateTradingAccount succeeded, while the remove commands
                        // above were fed either way.
                        if (fetch_trading_account_ok)
                        {
                            foreach (string key in dicAccUptSimCmd.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key,
                                    Value = dicAccUptSimCmd[key]
                                });
                            }

                            // An account that is new in this reply can get two update commands,
                            // one from each dictionary, under the same key.
                            foreach (string key in dicAccUptCmd.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext()
                                {
                                    Key = key,
                                    Value = dicAccUptCmd[key]
                                });
                            }
                        }
                    }

                    // Unlike the type 1 branch, this branch does not call PortfolioUpdate.
                    break;

                // Both margin types go to OnMarginUpdate with the arguments unchanged.
                case 5:
                case 9:
                    OnMarginUpdate(type, accountMask, count);
                    break;

                case 33://adiOnUpdateGroupPositionCombo
                    // Pending group-position updates are deduplicated by "type^mask". A key is
                    // enqueued only once while pending, and later notifications only overwrite the
                    // count, so the worker processes the latest count once.
                    string keystr33 = string.Format("{0}^{1}", type, accountMask);
                    // Locking _dctGrpPosUpt makes the pending check, the enqueue and the count
                    // write one step for every caller that locks the same object, so two racing
                    // notifications cannot enqueue the same key twice.
                    lock (_dctGrpPosUpt)
                    {
                        if (!_dctGrpPosUpt.ContainsKey(keystr33))
                        {
                            // For example, three type 33 notifications for "B1-A1" with counts 4,
                            // 5 and 6 before the worker runs leave "33^B1-A1" in the queue once,
                            // with its count at 6.
                            _queueGrpPosUpt.Enqueue(keystr33);
                        }
                        // The count is overwritten on every notification, whether or not the key
                        // was already pending.
                        _dctGrpPosUpt[keystr33] = count;
                    }
                    // The worker is resumed after the lock is released, so it can take the key
                    // without waiting on this thread.
                    qGrpPosUptWorker.Resume();

                    break;


                case 34://adiOnUpdateAccountPositionMaliOpt

                    // The type number is part of the key, so "34^B1-A1" and "33^B1-A1" are pending
                    // separately even though they share the same queue and count map.
                    string keystr34 = string.Format("{0}^{1}", type, accountMask);
                    lock (_dctGrpPosUpt)
                    {
                        if (!_dctGrpPosUpt.ContainsKey(keystr34))
                        {
                            _queueGrpPosUpt.Enqueue(keystr34);
                        }
                        _dctGrpPosUpt[keystr34] = count;
                    }
                    qGrpPosUptWorker.Resume();

                    break;

                case 36://adiOnUpdateAccountGroupPositionSimulated
                    // Type 36 uses the same queue, count map and worker as types 33 and 34.
                    string keystr36 = string.Format("{0}^{1}", type, accountMask);
                    lock (_dctGrpPosUpt)
                    {
                        if (!_dctGrpPosUpt.ContainsKey(keystr36))
                        {
                            _queueGrpPosUpt.Enqueue(keystr36);
                        }
                        _dctGrpPosUpt[keystr36] = count;
                    }
                    qGrpPosUptWorker.Resume();

                    break;

                case 35://adiOnUpdateAccountGroupPositionMaliOpt
                    // Type 35 follows the same pattern; the four group-position cases differ only
                    // in the type number inside the key.
                    string keystr35 = string.Format("{0}^{1}", type, accountMask);
                    lock (_dctGrpPosUpt)
                    {
                        if (!_dctGrpPosUpt.ContainsKey(keystr35))
                        {
                            _queueGrpPosUpt.Enqueue(keystr35);
                        }
                        _dctGrpPosUpt[keystr35] = count;
                    }
                    qGrpPosUptWorker.Resume();

                    break;





                case 7: //adiOnUpdatePosition or adiOnUpdateAccountPosition
                case 8: //adiOnUpdateCombPosition
                case 11://adiOnUpdateAccountCombPosition
                case 14://adiOnUpdateZeroAccountPosition
                    // During connection, type 11 is ignored until the API is ready and type 8 is
                    // ignored afterwards, so each combination update is handled only once.
                    if ((TCTradeAPI_is_ready) && (type == 8))
                    {
                        //忽略連線中的第二次更新
                        break;
                    }
                    else if ((!TCTradeAPI_is_ready) && (type == 11))
                    {
                        //忽略連線中的第一次更新
                        break;
                    }

                    // A zero count is recorded and announced right away, because no position query
                    // will follow to report it.
                    if ((type == 7) && (count == 0))
                    {
                        // Only a zero count is written to dict_position_count here; this method
                        // records nothing for type 14 or for nonzero counts.
                        dict_position_count[accountMask] = count;
                    }
                    else if ((type == 8) || (type == 11))
                    {
                        if (count == 0)
                        {
                            dict_combPosition_count[accountMask] = count;
                        }
                    }

                    if ((type == 7) && (count == 0))
                    {
                        // With no subscribers the null-conditional call does nothing, but the zero
                        // count for type 7 has still been stored above.
                        OnPositionCount?.Invoke(accountMask, 0);
                    }
                    else if ((type == 8) || (type == 11))
                    {
                        if (count == 0)
                        {
                            // Types 8 and 11 reach this only after the readiness filter above, so
                            // a zero combination count is announced once per accepted
                            // notification.
                            OnCombPositionCount?.Invoke(accountMask, 0);
                        }
                    }

                    if ((type == 8) || (type == 11))
                    {
                        // For type 11 and mask "B1-A1" the key is "11^B1-A1", so types 8 and 11
                        // for the same mask keep separate keys and counts.
                        string upt_key = string.Format("{0}^{1}", type, accountMask);
                        // Combination updates are enqueued on every notification without a pending
                        // check; only the count is overwritten per key.
                        _queueCombPosUpt.Enqueue(upt_key);
                        // Three notifications in a row put the same key in the queue three times,
                        // while the count map keeps only the last count.
                        _dctPosCombUpt[upt_key] = count;

                        // The worker is resumed after every accepted combination notification,
                        // including ones with a zero count.
                        qCombPosUptWorker.Resume();
                    }
                    else if ((type == 14))
                    {

                        //因為api回傳一樣的key值，但是rtuptid是zero的
                        //所以在重查的時候增加判斷zero的Rt跟greeks id值，就可以使用


                        #region 判斷更新某Broker ID的部位 與 該部位的選擇權即時報價
                        string keystr_rt = string.Format("{0}|ZeroRtUptID", accountMask);
                        // For mask "B1-A1" the two IDs are requested as "B1-A1|ZeroRtUptID" and
                        // "B1-A1|ZeroGreeksUptID", which are separate from the "|RtUptID" keys
                        // that the type 7 branch uses.
                        string keystr_greeks = string.Format("{0}|ZeroGreeksUptID", accountMask);


                        // The key includes type 14, so zero-position IDs are stored under
                        // "14^mask", apart from type 7's IDs under "7^mask".
                        string upt_key = string.Format("{0}^{1}", type, accountMask);

                        //快速異動更新有變動時，才排入異動查詢
                        //例如兩個不同的Future部位異動，更新的Rt id 一定會不同，以這個作為研判更新的方式
                        //但是選擇權異動，不一定會Rt id會變
                        string newRtUpdID = _tradeApi.GetGeneralService(keystr_rt);
                        // The general-service reply is compared only as text, so any change in the
                        // string counts as a change.
                        string newGreeksUpdID = _tradeApi.GetGeneralService(keystr_greeks);

                        //偶爾會收到空的id
                        if (string.IsNullOrEmpty(newRtUpdID))
                        {
                            // An empty ID is replaced by a new GUID. It can never equal the stored
                            // ID, so an empty answer always forces a refresh.
                            Guid guid = Guid.NewGuid();
                            newRtUpdID = guid.ToString();
                        }
                        if (string.IsNullOrEmpty(newGreeksUpdID))
                        {
                            Guid guid = Guid.NewGuid();
                            newGreeksUpdID = guid.ToString();
                        }


                        // On the first notification for a key no ID is stored yet, so strRtID
                        // stays empty, any new ID differs from it, and a refresh is queued.
                        string strRtID = "";
                        if (_dctRtUpdID.ContainsKey(upt_key))
                        {
                            strRtID = _dctRtUpdID[upt_key];
                        }
                        // The new ID is stored before comparing, so the next notification compares
                        // against this one even if no query is queued.
                        _dctRtUpdID[upt_key] = newRtUpdID;//一定要記錄這次的比對結果;

                        string strGreeksID = "";
                        if (_dctGreeksUpdID.ContainsKey(upt_key))
                        {
                            strGreeksID = _dctGreeksUpdID[upt_key];
                        }

                        _dctGreeksUpdID[upt_key] = newGreeksUpdID;//一定要記錄這次的比對結果;

                        // A changed Rt ID queues a full position refresh. Option-only changes may
                        // keep the same Rt ID, so the Greeks ID is checked only when Rt is
                        // unchanged.
                        if (newRtUpdID != strRtID)//比對(上次查詢的Rt ID[string])和(快速異動更新的Rt id)是不同的
                        {
                            lock (_dctPosRtUpt)
                            {
                                if (!_dctPosRtUpt.ContainsKey(upt_key))
                                {
                                    // The key is enqueued only when no refresh for it is pending;
                                    // otherwise only the count changes. A burst of changes
                                    // therefore leads to one queued query carrying the latest
                                    // count.
                                    _queueRtPosUpt.Enqueue(upt_key);
                                }
                                // The count is overwritten even when the key is already pending.
                                _dctPosRtUpt[upt_key] = count;
                            }
                            lock (_dctPosGreeksUpt)
                            {
                                int temp_count;
                                // A pending Greeks refresh for the key is dropped, because the
                                // full position refresh queued above covers it.
                                _dctPosGreeksUpt.TryRemove(upt_key, out temp_count);
                            }

                            // qPosUptWorker serves both the Rt queue and the Greeks queue, so it
                            // is resumed from either branch.
                            qPosUptWorker.Resume();
                        }
                        else if (newGreeksUpdID != strGreeksID)//比對(上次查詢的Greeks ID[string])和(快速異動更新的Greeks id)是不同的
                        {
                            // This branch is reached only when the Rt ID is unchanged and the
                            // Greeks ID changed. For example, with stored Rt "r1" and Greeks "g1",
                            // a notification bringing "r1" and "g2" queues only a Greeks refresh,
                            // while "r2" and "g2" would queue the full refresh and drop any
                            // pending Greeks one.
                            lock (_dctPosGreeksUpt)
                            {
                                if (!_dctPosGreeksUpt.ContainsKey(upt_key))
                                {
                                    _queueGreeksPosUpt.Enqueue(upt_key);
                                }
                                _dctPosGreeksUpt[upt_key] = count;
                            }

                            qPosUptWorker.Resume();
                        }

                        #endregion
                    }
                    else
                    {
                        #region 判斷更新某Broker ID的部位 與 該部位的選擇權即時報價
                        // Same logic as the zero-position branch, using the non-zero RtUptID and
                        // GreeksUptID keys.
                        string keystr_rt = string.Format("{0}|RtUptID", accountMask);
                        // This branch serves type 7 only, since types 8, 11 and 14 are handled
                        // above. A type 7 notification with count 0 also reaches it, after its
                        // zero count was stored and announced.
                        string keystr_greeks = string.Format("{0}|GreeksUptID", accountMask);


                        // For mask "B1-A1" the key is "7^B1-A1", which the account refresh finds
                        // with its "broker-account" substring test.
                        string upt_key = string.Format("{0}^{1}", type, accountMask);

                        //快速異動更新有變動時，才排入異動查詢
                        //例如兩個不同的Future部位異動，更新的Rt id 一定會不同，以這個作為研判更新的方式
                        //但是選擇權異動，不一定會Rt id會變
                        string newRtUpdID = _tradeApi.GetGeneralService(keystr_rt);
                        string newGreeksUpdID = _tradeApi.GetGeneralService(keystr_greeks);

                        //偶爾會收到空的id
                        if (string.IsNullOrEmpty(newRtUpdID))
                        {
                            Guid guid = Guid.NewGuid();
                            newRtUpdID = guid.ToString();
                        }
                        if (string.IsNullOrEmpty(newGreeksUpdID))
                        {
                            Guid guid = Guid.NewGuid();
                            newGreeksUpdID = guid.ToString();
                        }


                        string strRtID = "";
                        if (_dctRtUpdID.ContainsKey(upt_key))
                        {
                            strRtID = _dctRtUpdID[upt_key];
                        }

                        _dctRtUpdID[upt_key] = newRtUpdID;//一定要記錄這次的比對結果;

                        string strGreeksID = "";
                        if (_dctGreeksUpdID.ContainsKey(upt_key))
                        {
                            strGreeksID = _dctGreeksUpdID[upt_key];
                        }
                        //一定要記錄這次的比對結果;
                        _dctGreeksUpdID[upt_key] = newGreeksUpdID;

                        if (newRtUpdID != strRtID)//比對(上次查詢的Rt ID[string])和(快速異動更新的Rt id)是不同的
                        {
                            lock (_dctPosRtUpt)
                            {
                                if (!_dctPosRtUpt.ContainsKey(upt_key))
                                {
                                    _queueRtPosUpt.Enqueue(upt_key);
                                }
                                _dctPosRtUpt[upt_key] = count;
                            }
                            lock (_dctPosGreeksUpt)
                            {
                                int temp_count;
                                _dctPosGreeksUpt.TryRemove(upt_key, out temp_count);
                            }

                            qPosUptWorker.Resume();
                        }
                        else if (newGreeksUpdID != strGreeksID)//比對(上次查詢的Greeks ID[string])和(快速異動更新的Greeks id)是不同的
                        {
                            lock (_dctPosGreeksUpt)
                            {
                                if (!_dctPosGreeksUpt.ContainsKey(upt_key))
                                {
                                    _queueGreeksPosUpt.Enqueue(upt_key);
                                }
                                _dctPosGreeksUpt[upt_key] = count;
                            }

                            qPosUptWorker.Resume();
                        }

                        #endregion
                    }
                    break;

                #endregion OnUpdateAccount

                #region 成交回報
                //成交回報
                //更新行權明細
                case 21:
                    // The notification is logged before the empty-mask check, so even an empty
                    // mask leaves a log line.
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnAccountUpdate[{1},{2},{3}] ", _shortID, type, accountMask, count));

                    // An empty accountMask leaves the whole method; no report is cleared or built.
                    if (accountMask == "") { return; }
                    // An existing list is emptied in place. If the account has no list yet, none
                    // is created here, and the rows below go through StoreExerciseData.
                    if (_exerciseDatas.ContainsKey(accountMask)) { _exerciseDatas[accountMask].Clear(); }

                    // A zero or negative count skips the loop, so after the clear above the
                    // account's exercise list stays empty and nothing is fed.
                    for (int i = 0; i < count; i++)
                    {
                        // Each row has its own try, so a row whose read or conversion throws is
                        // dropped and the loop moves on to the next index.
                        try
                        {
                            bool bLast = false;
                            // Only the final row is marked IsLast, which tells consumers the batch
                            // is complete. A count of 0 produces no rows and no IsLast marker.
                            if (i == count - 1) { bLast = true; }

                            TCTradeWrapperAPILib.ADIExerciseStatus item = new TCTradeWrapperAPILib.ADIExerciseStatus();
                            // The mask scopes the query to one account, and index i picks the row.
                            _tradeApi.GetAccountData(type, i, accountMask, item);

                            string LoginID = item.GetItemData("LoginID");
                            string UserName = item.GetItemData("UserName");
                            string BrokerID = item.GetItemData("BrokerID");
                            string BrokerName = item.GetItemData("BrokerName");
                            string Account = item.GetItemData("Account");
                            string AccountName = item.GetItemData("AccountName");
                            string Symbol = item.GetItemData("Symbol");
                            string Volume = item.GetItemData("Volume");

                            string OffsetFlag = item.GetItemData("OffsetFlag");
                            string OffsetFlagString = "";
                            // Offset codes 1, 2 and 3 are looked up as resources; any other code
                            // leaves OffsetFlagString empty.
                            if (OffsetFlag == "1") { OffsetFlagString = Func.GetResource("OffsetFlag.1", "平仓").ToString(); }
                            else if (OffsetFlag == "2") { OffsetFlagString = Func.GetResource("OffsetFlag.2", "平今").ToString(); }
                            else if (OffsetFlag == "3") { OffsetFlagString = Func.GetResource("OffsetFlag.3", "平昨").ToString(); }

                            string HedgeFlag = item.GetItemData("HedgeFlag");
                            // The resource key is the field name plus the raw code, such as
                            // "HedgeFlag.1" for code 1, and the raw code itself is the second
                            // argument. Action type, direction, reserve flag and close flag below
                            // use the same pattern.
                            string HedgeFlagString = Func.GetResource("HedgeFlag." + HedgeFlag, HedgeFlag).ToString();

                            string ActionType = item.GetItemData("ActionType");
                            string ActionTypeString = Func.GetResource("ActionType." + ActionType, ActionType).ToString();

                            string CancelString = "";
                            // Action types other than 2 and 3 use the same cancel text as type 1.
                            if (ActionType == "1") { CancelString = Func.GetResource("ExerciseStatus.k27", "取消行权").ToString(); }
                            else if (ActionType == "2") { CancelString = Func.GetResource("ExerciseStatus.k31", "取消放弃行权").ToString(); }
                            else if (ActionType == "3") { CancelString = Func.GetResource("ExerciseStatus.k34", "取消自对冲").ToString(); }
                            else { CancelString = Func.GetResource("ExerciseStatus.k27", "取消行权").ToString(); }

                            string PosiDirection = item.GetItemData("PosiDirection");
                            string PosiDirectionString = Func.GetResource("PosiDirection." + PosiDirection, PosiDirection).ToString();

                            string ReservePositionFlag = item.GetItemData("ReservePositionFlag");
                            string ReservePositionFlagString = Func.GetResource("ReservePositionFlag." + ReservePositionFlag, ReservePositionFlag).ToString();

                            string CloseFlag = item.GetItemData("CloseFlag");
                            string CloseFlagString = Func.GetResource("CloseFlag." + CloseFlag, CloseFlag).ToString();

                            string RequestID = item.GetItemData("RequestID");
                            string ExchangeID = item.GetItemData("ExchangeID");
                            string ExchangeInstID = item.GetItemData("ExchangeInstID");
                            string TradingDay = item.GetItemData("TradingDay");
                            string SettlementID = item.GetItemData("SettlementID");
                            string InsertDate = item.GetItemData("InsertDate");
                            string InsertTime = item.GetItemData("InsertTime");
                            string CancelTime = item.GetItemData("CancelTime");
                            string ExecResult = item.GetItemData("ExecResult");
                            string StatusMsg = item.GetItemData("StatusMsg");
                            string ExecOrderSysID = item.GetItemData("ExecOrderSysID");

                            string _ExecStatus = item.GetItemData("ExecStatus");
                            // ExecStatusString is always "code:" followed by the resource text,
                            // which may be empty, for example "5:".
                            string ExecStatus = _ExecStatus + ":" + Func.GetResource("ExecStatus." + _ExecStatus, "").ToString();
                            string UpdateTime = item.GetItemData("UpdateTime");
                            string SetPRIADJ = Util.GetInstrumentInfo(Symbol).SetPRIADJ;
                            string SelfCloseFlag = item.GetItemData("SelfCloseFlag");
                            string SelfCloseFlagString = "";
                            // Code 1 is looked up under the key "SelfCloseFlag.2" and code 3 under
                            // "SelfCloseFlag.3"; any other code is shown as the raw value.
                            if (SelfCloseFlag == "1") { SelfCloseFlagString = Func.GetResource("SelfCloseFlag.2", SelfCloseFlag).ToString(); }
                            else if (SelfCloseFlag == "3") { SelfCloseFlagString = Func.GetResource("SelfCloseFlag.3", SelfCloseFlag).ToString(); }
                            else { SelfCloseFlagString = SelfCloseFlag; }

                            string SymbolA = item.GetItemData("SymbolA");
                            string SymbolB = item.GetItemData("SymbolB");
                            string SpreadType = item.GetItemData("SpreadType");
                            string SpreadTypeString = item.GetItemData("SpreadTypeString");
                            string Product = item.GetItemData("ProductID");
                            string Underlying = item.GetItemData("UnderlyingInstrID");
                            string IsOffset = item.GetItemData("IsOffset");
                            string SelfCloseRef = item.GetItemData("SelfCloseRef");


                            // Both strings start empty, so a time that fails every conversion
                            // below is shown as empty.
                            string InsertDate_yyyyMMdd = "";
                            string InsertTime_HHmmss = "";

                            // A time of up to six digits with no colon is read as HHmmss, so 93015
                            // becomes "09:30:15". Any other form is passed through unchanged.
                            if (InsertTime != "" && InsertTime.Length <= 6 && InsertTime.IndexOf(':') < 0)
                            {
                                //InsertTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                // If the digits do not parse, for example "9a", InsertTime_HHmmss
                                // stays empty, because the else branch that copies the raw value
                                // is not taken.
                                if (int.TryParse(InsertTime, out tmp_time))
                                {
                                    InsertTime_HHmmss = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            else
                            {
                                // Values that contain a colon, such as "09:30:15", or that are
                                // longer than six characters are copied unchanged.
                                InsertTime_HHmmss = InsertTime;
                            }

                            // An eight-digit date becomes "yyyy/MM/dd", an empty date becomes "-",
                            // and anything else is kept as is.
                            if (InsertDate.Length >= 8)
                            {
                                // The first four characters become the year and the next two pairs
                                // the month and the day; characters after the eighth are dropped.
                                InsertDate_yyyyMMdd = InsertDate.Substring(0, 4) + "/" + InsertDate.Substring(4, 2) + "/" + InsertDate.Substring(6, 2);
                            }
                            else if (InsertDate == "")
                            {
                                // The "-" marker also selects the time-only conversion branch
                                // below.
                                InsertDate_yyyyMMdd = "-";
                            }
                            else
                            {
                                InsertDate_yyyyMMdd = InsertDate;
                            }

                            // A date that is not ten characters long after reformatting passes
                            // this test but is not converted, so both the date and the time stay
                            // as formatted above.
                            if (InsertDate_yyyyMMdd != "" && InsertDate_yyyyMMdd != "-")
                            {
                                try
                                {
                                    // Only a ten-character "yyyy/MM/dd" date is combined with the
                                    // time. Both are treated as UTC and converted to local time,
                                    // so the local date can roll over.
                                    if (InsertDate_yyyyMMdd.Length == 10)
                                    {
                                        // If Parse throws, the catch blanks only the time.
                                        // InsertDate_yyyyMMdd keeps its unconverted "yyyy/MM/dd"
                                        // text, because it is reassigned only after a successful
                                        // parse.
                                        DateTime dt_ins = DateTime.SpecifyKind(DateTime.Parse(InsertDate_yyyyMMdd + " " + InsertTime_HHmmss), DateTimeKind.Utc);
                                        // On a machine at UTC+8, a stored 20:00 becomes 04:00 on
                                        // the following day, and both the date and the time
                                        // strings take the local values.
                                        DateTime dt_ins_local = dt_ins.ToLocalTime();
                                        InsertDate_yyyyMMdd = dt_ins_local.ToString("yyyy'/'MM'/'dd");
                                        InsertTime_HHmmss = dt_ins_local.ToString("HH:mm:ss");
                                    }
                                }
                                catch (Exception) { InsertTime_HHmmss = ""; }
                            }
                            else
                            {
                                try
                                {
                                    InsertDate_yyyyMMdd = "-";
                                    // With no date, DateTime.Parse puts the time on today's date
                                    // before the UTC-to-local conversion, and only the local time
                                    // is kept.
                                    DateTime dt_ins = DateTime.SpecifyKind(DateTime.Parse(InsertTime_HHmmss), DateTimeKind.Utc);
                                    DateTime dt_ins_local = dt_ins.ToLocalTime();
                                    InsertTime_HHmmss = dt_ins_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { InsertTime_HHmmss = ""; }
                            }


                            // Unlike InsertTime, a compact UpdateTime is rewritten into UpdateTime
                            // itself. A value that fails TryParse stays as it was read and is left
                            // to DateTime.Parse below.
                            if (UpdateTime != "" && UpdateTime.Length <= 6 && UpdateTime.IndexOf(':') < 0)
                            {
                                //UpdateTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                if (int.TryParse(UpdateTime, out tmp_time))
                                {
                                    UpdateTime = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            string UpdateTime_HHmmss = "";
                            // An empty UpdateTime skips the conversion and stays empty.
                            if (UpdateTime != "")
                            {
                                try
                                {
                                    // Update and cancel times are treated as UTC and shown in
                                    // local HH:mm:ss. Unparsable values become empty.
                                    DateTime dt_upt = DateTime.SpecifyKind(DateTime.Parse(UpdateTime), DateTimeKind.Utc);
                                    DateTime dt_upt_local = dt_upt.ToLocalTime();
                                    UpdateTime_HHmmss = dt_upt_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { UpdateTime_HHmmss = ""; }
                            }

                            // CancelTime goes through the same two steps as UpdateTime: compact
                            // digits become HH:mm:ss, then the value is read as UTC and shown in
                            // local time.
                            if (CancelTime != "" && CancelTime.Length <= 6 && CancelTime.IndexOf(':') < 0)
                            {
                                //CancelTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                if (int.TryParse(CancelTime, out tmp_time))
                                {
                                    CancelTime = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            string CancelTime_HHmmss = "";
                            if (CancelTime != "")
                            {
                                try
                                {
                                    DateTime dt_can = DateTime.SpecifyKind(DateTime.Parse(CancelTime), DateTimeKind.Utc);
                                    DateTime dt_can_local = dt_can.ToLocalTime();
                                    CancelTime_HHmmss = dt_can_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { CancelTime_HHmmss = ""; }
                            }

                            // The record keeps both the raw codes and their display strings.
                            // ExecStatus holds the raw code, and ExecStatusString holds the
                            // combined "code:text" value.
                            ExerciseData newExerciseData = new ExerciseData()
                            {
                                LoginID = LoginID,
                                UserName = UserName,
                                BrokerID = BrokerID,
                                BrokerName = BrokerName,
                                Account = Account,
                                AccountName = AccountName,
                                Symbol = Symbol,
                                SymbolA = SymbolA,
                                SymbolB = SymbolB,
                                Volume = Volume,
                                OffsetFlag = OffsetFlag,
                                OffsetFlagString = OffsetFlagString,
                                HedgeFlag = HedgeFlag,
                                HedgeFlagString = HedgeFlagString,
                                ActionType = ActionType,
                                ActionTypeString = ActionTypeString,
                                PosiDirection = PosiDirection,
                                PosiDirectionString = PosiDirectionString,
                                ReservePositionFlag = ReservePositionFlag,
                                ReservePositionFlagString = ReservePositionFlagString,
                                CloseFlag = CloseFlag,
                                CloseFlagString = CloseFlagString,
                                RequestID = RequestID,
                                ExchangeID = ExchangeID,
                                ExchangeInstID = ExchangeInstID,
                                TradingDay = TradingDay,
                                SettlementID = SettlementID,
                                InsertDate = InsertDate_yyyyMMdd,
                                InsertTime = InsertTime_HHmmss,
                                CancelTime = CancelTime_HHmmss,
                                ExecResult = ExecResult,
                                StatusMsg = StatusMsg,
                                ExecOrderSysID = ExecOrderSysID,
                                ExecStatus = _ExecStatus,
                                ExecStatusString = ExecStatus,
                                CancelString = CancelString,
                                UpdateTime = UpdateTime_HHmmss,
                                SetPRIADJ = SetPRIADJ,
                                SelfCloseFlag = SelfCloseFlag,
                                SelfCloseFlagString = SelfCloseFlagString,
                                SpreadType = SpreadType,
                                SpreadTypeString = SpreadTypeString,
                                Product = Product,
                                Underlying = Underlying,
                                IsOffset = IsOffset,
                                SelfCloseRef = SelfCloseRef
                            };

                            newExerciseData.IsLast = bLast;

                            // Each row is stored in the per-account cache and also pushed on its
                            // own channel key to listeners.
                            if (newExerciseData != null)
                            {
                                StoreExerciseData(newExerciseData);

                                ExerciseDataWorkSetDataContext ctx = new ExerciseDataWorkSetDataContext()
                                {
                                    Key = newExerciseData.ToChannelKey(),
                                    Value = newExerciseData
                                };
                                // Rows are fed one at a time, so listeners receive them one by one
                                // and learn from IsLast that the batch has ended.
                                _orderWorkSet.Feed(ctx);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    break;

                //更新組合成交回報資訊
                case 32:
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnAccountUpdate[{1},{2},{3}] ", _shortID, type, accountMask, count));

                    // An empty mask returns from the whole method, so the re-query bookkeeping
                    // below is not touched either.
                    if (accountMask == "") { return; }
                    // Unlike the exercise report, a missing list is created here, so after any
                    // reply with a non-empty mask the account has a list, possibly empty.
                    if (_combReportDatas.ContainsKey(accountMask))
                    {
                        _combReportDatas[accountMask].Clear();
                    }
                    else
                    {
                        _combReportDatas[accountMask] = new List<CombReportData>();
                    }

                    // Any non-negative count means this reply answers one pending combination
                    // re-query. When none are left, the retry timer is disposed and listeners are
                    // told the re-query finished.
                    if (count >= 0)
                    {
                        // The list works as a counter of outstanding re-queries, and each reply
                        // removes the oldest entry. With two pending, the first reply leaves one,
                        // and the second empties the list, disposes the timer and sends
                        // ReQueryOrder_OK_Comb. Replies after that find the list already empty and
                        // send the message again.
                        if (list_ReQueryOrder_Comb.Count > 0) { list_ReQueryOrder_Comb.RemoveAt(0); }

                        if (list_ReQueryOrder_Comb.Count == 0)
                        {
                            if (reloadTimer_queryCombReport != null)
                            {
                                // The timer is disposed and the field set to null, so the null
                                // test stops a second Dispose on later replies.
                                reloadTimer_queryCombReport.Dispose();
                                reloadTimer_queryCombReport = null;
                            }

                            // The message carries no payload, and it goes out even when count is
                            // 0.
                            Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, null, "ReQueryOrder_OK_Comb");
                        }
                    }

                    // A negative count skips both the re-query bookkeeping and this loop, but the
                    // account's list has already been cleared or created.
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            bool bLast = false;
                            if (i == count - 1) { bLast = true; }

                            TCTradeWrapperAPILib.adiCombinationOrderItem item = new TCTradeWrapperAPILib.adiCombinationOrderItem();
                            _tradeApi.GetAccountData(type, i, accountMask, item);

                            string BrokerID = item.GetItemData("BrokerID");
                            string Account = item.GetItemData("Account");
                            // Possible values are '1' for sell and '2' for buy.
                            string CombSide = item.GetItemData("CombSide");  //組合單買賣別, 0x31:'1' 賣單, 0x32:'2' 買單
                            string StatusMsg = item.GetItemData("StatusMsg");  //委託狀態訊息[如"委託已刪除", "交易所有價差檔更新但買賣價有變動"]
                            // Possible values are '0' for new, '1' for fully filled and '2' for
                            // partially filled.
                            string ExecType = item.GetItemData("ExecType");  //回報型態, 0x30:'0' New, 0x31:'1' 完全成交, 0x32:'2' 部份成交
                            string InsertTime = item.GetItemData("InsertTime");
                            string FilledTime = item.GetItemData("FilledTime");  //組合單完成時間
                            string OptCombCode = item.GetItemData("OptCombCode");
                            // When OptCombCode is empty, GroupCode is used instead.
                            if (OptCombCode == "")
                            {
                                OptCombCode = item.GetItemData("GroupCode");
                            }
                            string OrderID = item.GetItemData("OrderID");
                            string FilledID = item.GetItemData("FilledID");
                            string Quantity = item.GetItemData("Quantity");
                            string FilledQuantity = item.GetItemData("FilledQuantity");
                            string Symbol = item.GetItemData("Symbol");

                            string SpreadType = item.GetItemData("SpreadType");
                            string SpreadTypeString = item.GetItemData("SpreadTypeString");

                            string OptCombID = item.GetItemData("OptCombID");

                            _logManager.Debug(this, string.Format("[OnAccountUpdate] 32 BrokerID={0} Account={1} CombSide={2} StatusMsg={3} ExecType={4} InsertTime={5} FilledTime={6} OptCombCode={7} OrderID={8} FilledID={9} Quantity={10} FilledQuantity={11} Symbol={12} SpreadType={13} OptCombID={14}"
                                , BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTime, FilledTime, OptCombCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType, OptCombID));

                            int nQuantity = 0;
                            // Quantities that do not parse stay 0.
                            int.TryParse(Quantity, out nQuantity);
                            int nFilledQuantity = 0;
                            int.TryParse(FilledQuantity, out nFilledQuantity);

                            // Unlike the exercise report, there is no length limit here, so any
                            // colon-free numeric time is split as HHmmss, keeping the last two
                            // digits of each part.
                            if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                            {
                                //InsertTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                if (int.TryParse(InsertTime, out tmp_time))
                                {
                                    // For example, "1093015" gives (1093015 / 10000) % 100 = 9,
                                    // (1093015 / 100) % 100 = 30 and 1093015 % 100 = 15, so
                                    // "09:30:15"; the extra leading digits are dropped.
                                    InsertTime = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            string InsertTime_HHmmss = "";
                            if (InsertTime != "")
                            {
                                try
                                {
                                    // No date is combined here, so Parse places the time on the
                                    // current date before the UTC-to-local shift, and only the
                                    // local time of day is kept.
                                    DateTime dt_ins = DateTime.SpecifyKind(DateTime.Parse(InsertTime), DateTimeKind.Utc);
                                    DateTime dt_ins_local = dt_ins.ToLocalTime();
                                    InsertTime_HHmmss = dt_ins_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { InsertTime_HHmmss = ""; }
                            }

                            if (FilledTime != "" && FilledTime.IndexOf(':') < 0)
                            {
                                //FilledTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                if (int.TryParse(FilledTime, out tmp_time))
                                {
                                    // FilledTime uses the same unbounded HHmmss split and
                                    // UTC-to-local conversion as InsertTime.
                                    FilledTime = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            string FilledTime_HHmmss = "";
                            if (FilledTime != "")
                            {
                                try
                                {
                                    DateTime dt_fil = DateTime.SpecifyKind(DateTime.Parse(FilledTime), DateTimeKind.Utc);
                                    DateTime dt_fil_local = dt_fil.ToLocalTime();
                                    FilledTime_HHmmss = dt_fil_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { FilledTime_HHmmss = ""; }
                            }


                            // Rows without a symbol are dropped after parsing; IsLast is then
                            // never set if the last row is the one dropped.
                            if (Symbol == "")
                            {
                                continue;
                            }

                            // Quantities are stored as numbers, and the times are local HH:mm:ss
                            // strings or empty.
                            CombReportData combReportData = new CombReportData()
                            {
                                BrokerID = BrokerID,
                                Account = Account,
                                CombSide = CombSide,
                                StatusMsg = StatusMsg,
                                ExecType = ExecType,
                                InsertTime = InsertTime_HHmmss,
                                FilledTime = FilledTime_HHmmss,
                                OptCombCode = OptCombCode,
                                OrderID = OrderID,
                                FilledID = FilledID,
                                Quantity = nQuantity,
                                FilledQuantity = nFilledQuantity,
                                Symbol = Symbol,
                                SpreadType = SpreadType,
                                SpreadTypeString = SpreadTypeString,
                                OptCombID = OptCombID
                            };

                            combReportData.IsLast = bLast;

                            if (combReportData != null)
                            {
                                // As with exercise rows, each kept row is stored and then fed on
                                // its own channel key.
                                StoreCombReportData(combReportData);

                                CombReportDataWorkSetDataContext ctx = new CombReportDataWorkSetDataContext()
                                {
                                    Key = combReportData.ToChannelKey(),
                                    Value = combReportData
                                };
                                _orderWorkSet.Feed(ctx);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    break;

                //排程更新平倉明細
                case 12:
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnAccountUpdate[{1},{2},{3}] ", _shortID, type, accountMask, count));

                    if (accountMask == "") { return; }
                    // Only an existing detail list is cleared; as in the exercise report, none is
                    // created here.
                    if (_closedPositionDatas_detail.ContainsKey(accountMask))
                    {
                        _closedPositionDatas_detail[accountMask].Clear();
                    }

                    // A non-negative count ends the closed-position loading state. -200 (re-query
                    // failed) and -300 (same-day query not supported) also end it, and show a
                    // dialog only if a loading indicator was pending for this account.
                    if (count >= 0)
                    {
                        // All three handled outcomes send QueryClosedPositionData_OK for the mask.
                        // A negative count other than -200 and -300 sends nothing and leaves any
                        // loading entry in list_showLoading_closedPosition.
                        Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, accountMask, "QueryClosedPositionData_OK");
                        if (list_showLoading_closedPosition.Contains(accountMask)) { list_showLoading_closedPosition.Remove(accountMask); }
                    }
                    else if (count == -200)
                    {
                        Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, accountMask, "QueryClosedPositionData_OK");
                        if (list_showLoading_closedPosition.Contains(accountMask))
                        {
                            list_showLoading_closedPosition.Remove(accountMask);

                            // The dialog is created on the WPF dispatcher, because window objects
                            // belong to the UI thread. BeginInvoke returns at once, so the loop
                            // and the summary below run without waiting for the user.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                DialogWindow dw = new DialogWindow(false);
                                dw.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k15", "平仓明细重新查询失败").ToString();
                                dw.Owner = Application.Current.MainWindow;
                                // Hiding the no button leaves a dialog with a single button.
                                dw.btn_no.Visibility = Visibility.Collapsed;

                                // The dialog message is prefixed with the account's display name
                                // when the account is known, otherwise with the raw mask.
                                if (accountMask != "" && accountMask.IndexOf('-') > 0)
                                {
                                    int idx = accountMask.IndexOf('-');
                                    string brokerId = accountMask.Substring(0, idx);
                                    string accId = accountMask.Substring(idx + 1);
                                    // The account is looked up by the whole mask, and when it is
                                    // found its DisplayName replaces the mask in the message.
                                    TradingAccount account = GetTradingAccount(accountMask);

                                    if (account == null)
                                    {
                                        dw.txtBlock1.Text = accountMask + " " + dw.txtBlock1.Text;
                                    }
                                    else
                                    {
                                        dw.txtBlock1.Text = account.DisplayName + " " + dw.txtBlock1.Text;
                                    }
                                }

                                // ShowDialog blocks the UI thread until the user closes the
                                // dialog; it does not block the thread that delivered the
                                // notification.
                                dw.ShowDialog();
                            }));
                        }
                    }
                    else if (count == -300)
                    {
                        // -300 goes through the same steps as -200, with a different message.
                        Func.SendMessage(this, Define.MessageType.VirtualKeyStroke, accountMask, "QueryClosedPositionData_OK");
                        if (list_showLoading_closedPosition.Contains(accountMask))
                        {
                            list_showLoading_closedPosition.Remove(accountMask);

                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                DialogWindow dw = new DialogWindow(false);
                                dw.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k16", "未支援当日平仓查询").ToString();
                                dw.Owner = Application.Current.MainWindow;
                                dw.btn_no.Visibility = Visibility.Collapsed;

                                if (accountMask != "" && accountMask.IndexOf('-') > 0)
                                {
                                    int idx = accountMask.IndexOf('-');
                                    string brokerId = accountMask.Substring(0, idx);
                                    string accId = accountMask.Substring(idx + 1);
                                    TradingAccount account = GetTradingAccount(accountMask);

                                    if (account == null)
                                    {
                                        dw.txtBlock1.Text = accountMask + " " + dw.txtBlock1.Text;
                                    }
                                    else
                                    {
                                        dw.txtBlock1.Text = account.DisplayName + " " + dw.txtBlock1.Text;
                                    }
                                }

                                dw.ShowDialog();
                            }));
                        }
                    }

                    // A negative status count skips the loop, so after a failure code the detail
                    // list holds no rows.
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            // The closed-position item has typed properties, so this report reads
                            // no fields by string key.
                            TCTradeWrapperAPILib.ADIFutureClosedPosition item = new TCTradeWrapperAPILib.ADIFutureClosedPosition();
                            _tradeApi.GetAccountData(type, i, accountMask, item);

                            string Account = item.Account;
                            string AccountName = item.AccountName;
                            string BrokerID = item.BrokerID;
                            string BrokerName = item.BrokerName;
                            // Int64.MinValue is kept as a marker for a missing value; any other
                            // amount is divided by 10^10, so 25000000000 becomes 2.5.
                            decimal CloseProfitByDate = (item.CloseProfitByDate == Int64.MinValue) ? Int64.MinValue : (decimal)item.CloseProfitByDate / 10000000000;
                            // Every money field follows the same rule: a raw 1234500000 gives
                            // 0.12345, and Int64.MinValue stays as the decimal
                            // -9223372036854775808.
                            decimal CloseProfitByTrade = (item.CloseProfitByTrade == Int64.MinValue) ? Int64.MinValue : (decimal)item.CloseProfitByTrade / 10000000000;
                            decimal Fee = (item.Fee == Int64.MinValue) ? Int64.MinValue : (decimal)item.Fee / 10000000000;
                            string OrderID = item.OrderID;
                            string OrgOrderID = item.OrgOrderID;
                            int Side = item.Side;
                            string Symbol = item.Symbol;
                            decimal Tax = (item.Tax == Int64.MinValue) ? Int64.MinValue : (decimal)item.Tax / 10000000000;
                            // TradingDay is turned into text and reformatted below only if it has
                            // at least eight characters.
                            string TradingDay = item.TradingDay.ToString();

                            // An exception from this lookup drops the row, like any other error
                            // inside the row's try.
                            string SetPRIADJ = Util.GetInstrumentInfo(Symbol).SetPRIADJ;
                            string Exchange = item.Exchange;

                            int CloseQuantity = item.CloseQuantity;
                            string OpenDate = item.OpenDate.ToString();

                            // OpenDate 0 or negative shows as empty; an eight-digit value is
                            // reformatted as yyyy/MM/dd.
                            if (item.OpenDate > 0)
                            {
                                try
                                {
                                    // A positive OpenDate with fewer than eight digits is kept as
                                    // its plain digits.
                                    if (OpenDate.Length >= 8)
                                    {
                                        OpenDate = OpenDate.Substring(0, 4) + "/" + OpenDate.Substring(4, 2) + "/" + OpenDate.Substring(6, 2);
                                    }
                                }
                                catch (Exception) { OpenDate = ""; }
                            }
                            else
                            {
                                OpenDate = "";
                            }

                            // A TradingDay shorter than eight characters is kept unchanged.
                            if (TradingDay.Length >= 8)
                            {
                                TradingDay = TradingDay.Substring(0, 4) + "/" + TradingDay.Substring(4, 2) + "/" + TradingDay.Substring(6, 2);
                            }

                            // Index is the local time of processing with " 1" appended, not a
                            // trade time.
                            string Index = DateTime.Now.ToString("yyyy'/'MM'/'dd HH:mm:ss.fff");
                            // Prices stay as raw longs and are formatted by TCoreConvertToDisplay
                            // with -2, while money amounts use -3.
                            long OpenPrice = item.OpenPrice;
                            long ClosePrice = item.ClosePrice;
                            // Index carries the processing time plus " 1", so rows processed
                            // within the same millisecond get the same Index.
                            ClosedPositionData newClosedPositionData = new ClosedPositionData()
                            {
                                Account = Account,
                                AccountName = AccountName,
                                BrokerID = BrokerID,
                                BrokerName = BrokerName,
                                ClosePrice = ClosePrice,
                                ClosePriceString = TCoreConvertToDisplay(Symbol, ClosePrice, -2),
                                CloseProfitByDate = CloseProfitByDate,
                                CloseProfitByDateString = TCoreConvertToDisplay(Symbol, CloseProfitByDate, -3),
                                CloseProfitByTrade = CloseProfitByTrade,
                                CloseProfitByTradeString = TCoreConvertToDisplay(Symbol, CloseProfitByTrade, -3),
                                CloseVolume = CloseQuantity,
                                Fee = Fee,
                                FeeString = TCoreConvertToDisplay(Symbol, Fee, -3),
                                OpenPrice = OpenPrice,
                                OpenPriceString = TCoreConvertToDisplay(Symbol, OpenPrice, -2),
                                OrderID = OrderID,
                                OrgOrderID = OrgOrderID,
                                Side = Side,
                                Symbol = Symbol,
                                Tax = Tax,
                                TaxString = TCoreConvertToDisplay(Symbol, Tax, -3),
                                OpenDate = OpenDate,
                                TransactDate = TradingDay,
                                Index = Index + " 1",
                                SetPRIADJ = SetPRIADJ,
                                Exchange = Exchange
                            };

                            // For Side 1 the lots are long, the close price is the long average
                            // and the open price is the short average. Any other side mirrors
                            // this.
                            if (Side == 1)
                            {
                                newClosedPositionData.LongLots = newClosedPositionData.CloseVolume;
                                newClosedPositionData.ShortLots = 0;
                                newClosedPositionData.LongAvgPrice = item.ClosePrice;
                                newClosedPositionData.ShortAvgPrice = item.OpenPrice;
                            }
                            else
                            {
                                newClosedPositionData.LongLots = 0;
                                newClosedPositionData.ShortLots = newClosedPositionData.CloseVolume;
                                newClosedPositionData.LongAvgPrice = item.OpenPrice;
                                newClosedPositionData.ShortAvgPrice = item.ClosePrice;
                            }

                            // The average-price strings are built after Side has decided which raw
                            // price is the long one and which is the short one.
                            newClosedPositionData.LongAvgPriceString = TCoreConvertToDisplay(newClosedPositionData.Symbol, newClosedPositionData.LongAvgPrice, -2);
                            newClosedPositionData.ShortAvgPriceString = TCoreConvertToDisplay(newClosedPositionData.Symbol, newClosedPositionData.ShortAvgPrice, -2);

                            if (newClosedPositionData != null)
                            {
                                // Each row goes to the detail store with true. Unlike the other
                                // reports, rows are not fed to listeners here, and the summary
                                // below is built from the stored details.
                                StoreClosedPositionData(newClosedPositionData, true);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // The summary is rebuilt after every reply, including failure codes, from
                    // whatever detail rows were stored.
                    CreateClosedPositionSummary(accountMask);

                    break;
                #endregion

                #region 行權\放棄行權回報 Query
                //行權\放棄行權回報 Query
                case 15:
                    // This report writes no log line, and an empty mask returns from the method
                    // before anything is cleared.
                    if (accountMask == "") { return; }
                    // An existing lock-report list is emptied before refilling. A missing one is
                    // left for StoreLockReportData to create.
                    if (_lockReportDatas.ContainsKey(accountMask)) { _lockReportDatas[accountMask].Clear(); }

                    // Rows follow the same rules as the exercise report: indexes 0 to count - 1,
                    // each row in its own try, and only the final row marked IsLast.
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            bool bLast = false;
                            if (i == count - 1) { bLast = true; }

                            // Lock reports are read with the same ADIExerciseStatus wrapper as
                            // exercise reports, but only the fields below are taken.
                            TCTradeWrapperAPILib.ADIExerciseStatus item = new TCTradeWrapperAPILib.ADIExerciseStatus();
                            _tradeApi.GetAccountData(type, i, accountMask, item);

                            string LoginID = item.GetItemData("LoginID");
                            string UserName = item.GetItemData("UserName");
                            string BrokerID = item.GetItemData("BrokerID");
                            string BrokerName = item.GetItemData("BrokerName");
                            string Account = item.GetItemData("Account");
                            string AccountName = item.GetItemData("AccountName");
                            string Symbol = item.GetItemData("Symbol");
                            string Volume = item.GetItemData("Volume");

                            string OrderID = item.GetItemData("OrderID");
                            string ActionType = item.GetItemData("ActionType");
                            string ExchangeID = item.GetItemData("ExchangeID");
                            string ExchangeInstID = item.GetItemData("ExchangeInstID");
                            string InsertDate = item.GetItemData("InsertDate");
                            string InsertTime = item.GetItemData("InsertTime");
                            string UpdateTime = item.GetItemData("UpdateTime");
                            string ExecResult = item.GetItemData("ExecResult");
                            string StatusMsg = item.GetItemData("StatusMsg");
                            // LockStatus is passed through as a raw code with no resource lookup,
                            // unlike the exercise report's status.
                            string LockStatus = item.GetItemData("LockStatus");

                            // Both strings start empty, so a compact time that fails TryParse
                            // leaves InsertTime_HHmmss empty, as in the exercise report.
                            string InsertDate_yyyyMMdd = "";
                            string InsertTime_HHmmss = "";

                            // Lock-report times follow the same HHmmss and UTC-to-local rules as
                            // the exercise report above.
                            if (InsertTime != "" && InsertTime.Length <= 6 && InsertTime.IndexOf(':') < 0)
                            {
                                //InsertTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                if (int.TryParse(InsertTime, out tmp_time))
                                {
                                    InsertTime_HHmmss = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            else
                            {
                                InsertTime_HHmmss = InsertTime;
                            }

                            if (InsertDate.Length >= 8)
                            {
                                InsertDate_yyyyMMdd = InsertDate.Substring(0, 4) + "/" + InsertDate.Substring(4, 2) + "/" + InsertDate.Substring(6, 2);
                            }
                            else if (InsertDate == "")
                            {
                                InsertDate_yyyyMMdd = "-";
                            }
                            else
                            {
                                InsertDate_yyyyMMdd = InsertDate;
                            }

                            if (InsertDate_yyyyMMdd != "" && InsertDate_yyyyMMdd != "-")
                            {
                                try
                                {
                                    if (InsertDate_yyyyMMdd.Length == 10)
                                    {
                                        // A ten-character date is combined with the time and both
                                        // are shifted from UTC to local time, as in the exercise
                                        // report, so the date can change with the time zone.
                                        DateTime dt_ins = DateTime.SpecifyKind(DateTime.Parse(InsertDate_yyyyMMdd + " " + InsertTime_HHmmss), DateTimeKind.Utc);
                                        DateTime dt_ins_local = dt_ins.ToLocalTime();
                                        InsertDate_yyyyMMdd = dt_ins_local.ToString("yyyy'/'MM'/'dd");
                                        InsertTime_HHmmss = dt_ins_local.ToString("HH:mm:ss");
                                    }
                                }
                                catch (Exception) { InsertTime_HHmmss = ""; }
                            }
                            else
                            {
                                try
                                {
                                    InsertDate_yyyyMMdd = "-";
                                    // When the time is empty, DateTime.Parse throws on the empty
                                    // string and the catch leaves the time empty, while the date
                                    // stays "-".
                                    DateTime dt_ins = DateTime.SpecifyKind(DateTime.Parse(InsertTime_HHmmss), DateTimeKind.Utc);
                                    DateTime dt_ins_local = dt_ins.ToLocalTime();
                                    InsertTime_HHmmss = dt_ins_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { InsertTime_HHmmss = ""; }
                            }


                            // UpdateTime gets the compact-digit rewrite and the UTC-to-local
                            // conversion; lock reports read no cancel time.
                            if (UpdateTime != "" && UpdateTime.Length <= 6 && UpdateTime.IndexOf(':') < 0)
                            {
                                //UpdateTime = HHmmss, HH:00 - HH:59
                                int tmp_time = 0;
                                if (int.TryParse(UpdateTime, out tmp_time))
                                {
                                    UpdateTime = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, (tmp_time % 100));
                                }
                            }
                            string UpdateTime_HHmmss = "";
                            if (UpdateTime != "")
                            {
                                try
                                {
                                    DateTime dt_upt = DateTime.SpecifyKind(DateTime.Parse(UpdateTime), DateTimeKind.Utc);
                                    DateTime dt_upt_local = dt_upt.ToLocalTime();
                                    UpdateTime_HHmmss = dt_upt_local.ToString("HH:mm:ss");
                                }
                                catch (Exception) { UpdateTime_HHmmss = ""; }
                            }

                            // The record carries the converted date and times, and the raw codes
                            // for ActionType and LockStatus.
                            LockReportData newLockReportData = new LockReportData()
                            {
                                LoginID = LoginID,
                                UserName = UserName,
                                Account = Account,
                                AccountName = AccountName,
                                BrokerID = BrokerID,
                                BrokerName = BrokerName,
                                Symbol = Symbol,
                                Volume = Volume,
                                OrderID = OrderID,
                                ActionType = ActionType,
                                ExchangeID = ExchangeID,
                                ExchangeInstID = ExchangeInstID,
                                InsertDate = InsertDate_yyyyMMdd,
                                InsertTime = InsertTime_HHmmss,
                                UpdateTime = UpdateTime_HHmmss,
                                ExecResult = ExecResult,
                                StatusMsg = StatusMsg,
                                LockStatus = LockStatus
                            };

                            newLockReportData.IsLast = bLast;

                            if (newLockReportData != null)
                            {
                                // Each row is stored first and then fed on its own channel key, as
                                // with the exercise and combination reports.
                                StoreLockReportData(newLockReportData);

                                LockReportDataWorkSetDataContext ctx = new LockReportDataWorkSetDataContext()
                                {
                                    Key = newLockReportData.ToChannelKey(),
                                    Value = newLockReportData
                                };
                                _orderWorkSet.Feed(ctx);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    break;


                #endregion
            }
        }
    }
}
