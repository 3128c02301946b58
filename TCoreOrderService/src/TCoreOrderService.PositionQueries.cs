/*
 * Turns TCore execution reports into SlicedReport objects, turns TCore account records into
 * TradingAccount lists, and queues execution-report, position, combined-position, group, strategy,
 * spread and margin queries. Account loading fills _accountsName and _accountsShowName under keys
 * of the form "{BrokerID}-{Account}", and FetchSlicedReport later reads _accountsShowName with the
 * same key to pick a display name. Most query methods build a request, wrap it in a context keyed
 * by the request's ToChannelKey() and hand it to _reportStore.Feed; when _reportStore is null they
 * log a warning and return. The overloads taking bFromServer instead call
 * _tradeApi.QueryAccountData directly when that flag is set. On either path, position and
 * combined-position queries first re-raise a zero count for accounts whose stored count is already
 * 0.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using IOrderService = Puzzle.Predefine.Interfaces.Services.Order.IOrderService;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Copies one TCore execution report into a new SlicedReport and adds display fields
        /// derived from it. Any exception in the body is logged and the method returns null, so
        /// callers must handle a null result rather than a partly filled report.
        /// </summary>
        public SlicedReport FetchSlicedReport(TCTradeWrapperAPILib.RPTExecutionReport tcoreReport)
        {
            SlicedReport slicedReport = null;
            try
            {
                slicedReport = new SlicedReport();
                slicedReport.Account = (string)tcoreReport.Account;
                slicedReport.BrokerID = (string)tcoreReport.BrokerID;
                slicedReport.ReportID = tcoreReport.ReportID;

                // This uses the same "{BrokerID}-{Account}" key format that FetchTradingAccount
                // writes into _accountsShowName; for example, broker "B1" and account "A9" give
                // "B1-A9".
                var accountKey = string.Format("{0}-{1}", slicedReport.BrokerID, slicedReport.Account);
                // The reader lock guards the lookup in _accountsShowName, and the timeout -1 waits
                // without limit. When the key is missing, the raw account ID is shown instead.
                _AccountLock.AcquireReaderLock(-1);
                slicedReport.ShowAccount = _accountsShowName.ContainsKey(accountKey) ? _accountsShowName[accountKey] : slicedReport.Account;
                _AccountLock.ReleaseReaderLock();
                slicedReport.Exchange = (string)tcoreReport.Exchange;
                slicedReport.Symbol = (string)tcoreReport.Symbol;
                // The symbol name is tried first. If it comes back null or empty, the product show
                // name is used instead.
                slicedReport.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                if (slicedReport.ProductName.IsNullOrEmpty())
                {
                    slicedReport.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                }
                // Symbol type and buy/sell type come from helper mappings of the raw codes. Side
                // also keeps the raw code as an int.
                slicedReport.SymbolType = this.GetSymbolType(tcoreReport.SecurityType);
                slicedReport.BSType = this.GetBSType(tcoreReport.Side);
                slicedReport.Side = (int)tcoreReport.Side;
                // PositionEffect codes 0 and 10 map to Open, and 1, 2, 3 and 11 map to Close. Any
                // other code falls back to the side: Buy becomes Open and anything else becomes
                // Close, so code 5 on a sell gives Close.
                if (tcoreReport.PositionEffect == 0 || tcoreReport.PositionEffect == 10)
                {
                    slicedReport.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == 1 || tcoreReport.PositionEffect == 2 || tcoreReport.PositionEffect == 3 || tcoreReport.PositionEffect == 11)
                {
                    slicedReport.OpenClose = OpenCloseType.Close;
                }
                else
                {
                    if (slicedReport.BSType.Equals(BSType.Buy))
                    {
                        slicedReport.OpenClose = OpenCloseType.Open;
                    }
                    else
                    {
                        slicedReport.OpenClose = OpenCloseType.Close;
                    }
                }
                slicedReport.PositionEffect = tcoreReport.PositionEffect;
                // The display text is looked up under the resource key "PositionEffect.k" plus the
                // numeric code, for example "PositionEffect.k1". An empty string is the default
                // when the key is absent.
                slicedReport.PositionEffectString = I4Framework.Func.GetResource("PositionEffect.k" + tcoreReport.PositionEffect.ToString(), "").ToString();
                slicedReport.ExecType = tcoreReport.ExecType;
                // ExecType 20 and ExecType 8 each get their own status text. Every other ExecType
                // gets the third, completed-state text.
                if (tcoreReport.ExecType == 20)
                {
                    slicedReport.Status = "執行中";
                }
                else if (tcoreReport.ExecType == 8)
                {
                    slicedReport.Status = "已停止";
                }
                else
                {
                    slicedReport.Status = "已完成";
                }

                slicedReport.OrderQty = tcoreReport.OrderQty;
                slicedReport.LeavesQty = tcoreReport.LeavesQty;
                slicedReport.CumQty = tcoreReport.CumQty;
                slicedReport.LeavesQty = tcoreReport.LeavesQty;
                slicedReport.OriginalQty = tcoreReport.OriginalQty;
                slicedReport.Price = tcoreReport.Price;//價格
                // long.MinValue marks a report without a price, which is shown as "-". Only
                // PriceString is affected; Price keeps the raw value.
                if (slicedReport.Price == long.MinValue)
                {
                    slicedReport.PriceString = "-";
                }
                else
                {
                    //不影響原本價格的執行
                    slicedReport.PriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, slicedReport.Price);
                }
                slicedReport.AvgPrice = tcoreReport.AvgPrice;//成交均價
                // The average price goes through TCoreConvertToDisplay with the extra argument -2,
                // not through the plain converter used for Price.
                slicedReport.AvgPriceString = TCoreConvertToDisplay(slicedReport.Symbol, tcoreReport.AvgPrice, -2);
                slicedReport.OrderType = tcoreReport.OrderType;
                slicedReport.UserKey1 = tcoreReport.UserKey1;
                slicedReport.UserKey2 = tcoreReport.UserKey2;
                slicedReport.UserKey3 = tcoreReport.UserKey3;
                // TransactTime and ExCode are read as HHMMSS integers and treated as UTC. Negative
                // values leave the matching time string empty.
                long transac_time = tcoreReport.TransactTime;
                long ex_code = tcoreReport.ExCode;
                string time_date = "";
                string time_time = "";
                string ex_time = "";
                try
                {
                    if (transac_time >= 0)
                    {
                        time_date = "-";
                        // The digits are split by division: 93015 gives 9, 30 and 15, producing
                        // the text "09:30:15". DateTime.Parse attaches the current date, the value
                        // is marked UTC and then converted to local time. In a UTC+8 zone it
                        // becomes 17:30:15, and the date follows that conversion.
                        time_time = string.Format("{0:00}:{1:00}:{2:00}", (transac_time / 10000) % 100, (transac_time / 100) % 100, transac_time % 100);
                        DateTime local_time = DateTime.SpecifyKind(DateTime.Parse(time_time), DateTimeKind.Utc).ToLocalTime();
                        time_time = local_time.ToString("HH:mm:ss");
                        time_date = local_time.ToString("yyyy'/'MM'/'dd");
                    }
                }
                catch (Exception)
                {
                    // A time that cannot be parsed, such as 250000, lands here. The time text is
                    // cleared, while time_date keeps "-".
                    time_time = "";
                }

                try
                {
                    // When ExCode is present, its converted date replaces the one derived from
                    // TransactTime, so both StartDateTime and EndDateTime below use the
                    // exchange-time date.
                    if (ex_code >= 0)
                    {
                        time_date = "-";
                        ex_time = string.Format("{0:00}:{1:00}:{2:00}", (ex_code / 10000) % 100, (ex_code / 100) % 100, ex_code % 100);
                        DateTime local_ex_time = DateTime.SpecifyKind(DateTime.Parse(ex_time), DateTimeKind.Utc).ToLocalTime();
                        ex_time = local_ex_time.ToString("HH:mm:ss");
                        time_date = local_ex_time.ToString("yyyy'/'MM'/'dd");
                    }
                }
                catch (Exception)
                {
                    ex_time = "";
                }
                slicedReport.StartTime = time_time;
                DateTime tmpdate;
                // StartDateTime and EndDateTime are assigned only when the date and time text
                // parse together. Otherwise they keep whatever value the new SlicedReport started
                // with.
                if (DateTime.TryParse(time_date + " " + time_time, out tmpdate))
                {
                    slicedReport.StartDateTime = tmpdate;
                }
                slicedReport.EndTime = ex_time;
                if (DateTime.TryParse(time_date + " " + ex_time, out tmpdate))
                {
                    slicedReport.EndDateTime = tmpdate;
                }


            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchFilledReport exception {1}", _shortID, ex.ToString()));
                // Clearing the reference discards any partly filled report, so the caller receives
                // null.
                slicedReport = null;
            }
            return slicedReport;
        }
        /// <summary>
        /// Displays Account Type with its Name
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        internal string GetAccountDisplayType(TCTradeWrapperAPILib.ADIAccount account)
        {
            // The regex appends a comma after every character, so "SF" becomes "S,F," and splits
            // into "S", "F" and a trailing empty entry. Unknown codes and that empty entry take
            // the default branch, whose continue skips the separator, so only mapped types are
            // joined with "/". For "SF" the result is the Stock and Future resource texts joined
            // by "/". TrimEnd removes the slash left after the last type.
            string[] array = Regex.Replace(account.AccountType, ".{1}", "$0,").Trim().Split(',');
            StringBuilder accountType = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {

                switch (array[i])
                {
                    case "S":
                        accountType.Append(_gobalSetting.GetResource("AccountType.S", "Stock").ToString());
                        break;
                    case "F":
                        accountType.Append(_gobalSetting.GetResource("AccountType.F", "Future").ToString());
                        break;
                    case "O":
                        accountType.Append(_gobalSetting.GetResource("AccountType.O", "Option").ToString());
                        break;
                    default:
                        continue;
                }
                accountType.Append("/");
            }
            return accountType.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Uses the same one-character split as GetAccountDisplayType and adds Stock, Futures or
        /// Option for "S", "F" or "O". Other characters and the trailing empty entry are ignored,
        /// and repeated codes collapse in the set, so "SSF" yields two members.
        /// </summary>
        internal HashSet<SymbolType> GetSymbolTypeHashSet(TCTradeWrapperAPILib.ADIAccount account)
        {
            string[] array = Regex.Replace(account.AccountType, ".{1}", "$0,").Trim().Split(',');
            HashSet<SymbolType> hashSet = new HashSet<SymbolType>();
            for (int i = 0; i < array.Length; i++)
            {
                switch (array[i])
                {
                    case "S":
                        hashSet.Add(SymbolType.Stock);
                        break;
                    case "F":
                        hashSet.Add(SymbolType.Futures);
                        break;
                    case "O":
                        hashSet.Add(SymbolType.Option);
                        break;
                }
            }
            return hashSet;
        }
        /// <summary>
		/// Pull Accounts from TCaore
		/// </summary>
		/// <param name="type"></param>
		/// <param name="accountMask"></param>
		/// <param name="count"></param>
		/// <param name="fromTCoreAccounts"></param>
        /// <param name="bGroup">group multiple subaccount</param>
		/// <returns></returns>
		protected List<TradingAccount> FetchTradingAccount(
            int type,
            string accountMask,
            int count,
            List<TCTradeWrapperAPILib.ADIAccount> fromTCoreAccounts, bool bGroup = false)
        {
            // Returns one TradingAccount per account-type character of each accepted item, not one
            // per item: an item with type "SF" yields two entries carrying the same data. An item
            // is accepted when its Status is 2, and every item is accepted when bGroup is true.
            // The display-name maps are filled for every accepted item, even one that later
            // produces no TradingAccount because its OrderExchange is empty.
            List<TradingAccount> list = new List<TradingAccount>();
            foreach (TCTradeWrapperAPILib.ADIAccount item in fromTCoreAccounts)
            {
                if (item.Status == 2 | bGroup)
                {
                    var mappingKey = $"{item.BrokerID}-{item.Account}";
                    // Inserts "/" between the type characters, so "SFO" becomes "S/F/O", and then
                    // replaces each letter with its application resource text.
                    // Application.Current.FindResource throws if a key is missing, and nothing in
                    // this method catches that.
                    var AccountType = Regex.Replace(item.AccountType, ".{1}", "$0/").Trim().TrimEnd('/');

                    AccountType = AccountType.Replace("S", Application.Current.FindResource("AccountType.S").ToString());
                    AccountType = AccountType.Replace("F", Application.Current.FindResource("AccountType.F").ToString());
                    AccountType = AccountType.Replace("O", Application.Current.FindResource("AccountType.O").ToString());

                    //sim用的
                    if (item.Account.ToUpper() == "GUESTSIM")
                    {
                        // The simulation account is matched on its upper-cased ID. Its display
                        // name is the text after the last '#' in AccountName, followed by the
                        // account type in parentheses; for example, "x#Demo" becomes "Demo (…)".
                        var simAccountName = item.AccountName.Split('#').Last();
                        _accountsName[mappingKey] = simAccountName + " (" + AccountType + ")";
                        _accountsShowName[mappingKey] = simAccountName + " (" + AccountType + ")";
                    }
                    else
                    {
                        // For ordinary accounts, _accountsName keeps the raw AccountName, and only
                        // _accountsShowName gets the combined ID, name and type text.
                        _accountsName[mappingKey] = item.AccountName;
                        try
                        {
                            // IDs starting with "1999_" or "1998_" are shown in full. Other IDs
                            // drop everything up to and including the first "-", so "ABC-12345"
                            // shows as "12345". An ID without "-" gets IndexOf -1, and
                            // Substring(0) keeps it whole.
                            if (item.Account.StartsWith("1999_") || item.Account.StartsWith("1998_"))
                            {
                                _accountsShowName[mappingKey] = string.Format("{0} ({1}) ({2})", item.Account, item.AccountName, AccountType);
                            }
                            else
                            {
                                _accountsShowName[mappingKey] = string.Format("{0} ({1}) ({2})", item.Account.Substring(item.Account.IndexOf("-") + 1), item.AccountName, AccountType);
                            }
                        }
                        catch
                        {
                            // Any exception while building the shortened form falls back to the
                            // full account ID.
                            _accountsShowName[mappingKey] = string.Format("{0} ({1}) ({2})", item.Account, item.AccountName, AccountType);
                        }
                    }
                    string[] array = item.OrderExchange.Split(':');
                    // Regex.Split with an empty pattern splits between every character. The result
                    // holds the single letters plus empty strings, which the loop below skips.
                    string[] accountTypeCodes = Regex.Split(item.AccountType, string.Empty);
                    string agreements = item.GetStringItem("Agreements");
                    string accNeedCheckSignDoc = item.GetStringItem("AccNeedCheckSignDoc");
                    string accEnableTouchOrder = item.GetStringItem("AccEnableTouchOrder");
                    string brokerGroup = item.GetStringItem("BrokerGroup");
                    // 處理無基金公司群組ID的情況
                    if (string.IsNullOrEmpty(brokerGroup))
                    {
                        brokerGroup = item.BrokerID;
                    }
                    // Each "::" is collapsed to ":", so "A::B" becomes "A:B". An empty result
                    // means no TradingAccount is produced for this item.
                    string orderExchange = item.OrderExchange.Replace("::", ":");
                    if (!string.IsNullOrEmpty(orderExchange))
                    {
                        foreach (string accountTypeCode in accountTypeCodes)
                        {
                            if (!string.IsNullOrEmpty(accountTypeCode))
                            {
                                // Accounts loaded with bGroup set are marked as Group and get
                                // their sub-accounts read below. Others stay Normal, and no
                                // sub-accounts are added here.
                                AccountGroupType accountGroupType = AccountGroupType.Normal;
                                if (bGroup)
                                {
                                    accountGroupType = AccountGroupType.Group;
                                }
                                // AccountType on the entry keeps the raw code string, such as
                                // "SF", not the localized text built above. That text goes only
                                // into the show-name maps.
                                TradingAccount tradingAccount = new TradingAccount
                                {
                                    AccountId = item.Account,
                                    AccountName = item.AccountName,
                                    AccountType = item.AccountType,
                                    BrokerId = item.BrokerID,
                                    BrokerGroup = brokerGroup,
                                    BrokerName = item.BrokerName,
                                    LoginId = item.LoginID,
                                    OrderExchange = orderExchange,
                                    AccountGroupType = accountGroupType,
                                    Agreements = agreements,
                                    AccNeedCheckSignDoc = accNeedCheckSignDoc,
                                    AccEnableTouchOrder = accEnableTouchOrder
                                };

                                if (tradingAccount.AccountGroupType == AccountGroupType.Group)
                                {
                                    // The group order type is set before the sub-accounts are
                                    // built, so each SubAccount holds this value. Codes 10, 11,
                                    // 21, 22, 23 and 24 map to the listed types. Any other code,
                                    // including a missing one, becomes FullQty.
                                    string grpType = item.GetStringItem("GrpAcctOrdType");
                                    switch (grpType)
                                    {
                                        case "10":
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.NewOrder;
                                            break;
                                        case "11":
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.FullQty;
                                            break;
                                        case "21":
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.ProportionQty;
                                            break;
                                        case "22":
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.Sign;
                                            break;
                                        case "23":
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.Signedfigures;
                                            break;
                                        case "24":
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.Accuracy;
                                            break;
                                        default:
                                            tradingAccount.GrpAcctOrdType = GrpAcctOrdTypeType.FullQty;
                                            break;
                                    }
                                    //子帳號群組下單
                                    int subAccountCount = item.GetSubAccountCount();
                                    for (int i = 0; i < subAccountCount; i++)
                                    {
                                        // Each sub-account record is colon separated as broker,
                                        // account, type, multiplier and an optional fifth field.
                                        // At least four fields are needed, or the indexing throws.
                                        // For example, "B1:A2:F:1.5" gives multiplier 1.5 and
                                        // MultiplierType "2".
                                        string[] subAccount = item.GetSubAccountData(i).Split(':');
                                        string subBrokerID = subAccount[0];
                                        string subAccountID = subAccount[1];
                                        string subAccountType = subAccount[2];
                                        decimal multiplier = 1;
                                        // TryParse writes 0 on failure, so the multiplier is reset
                                        // to 1 for a missing or non-numeric value.
                                        if (!decimal.TryParse(subAccount[3], out multiplier))
                                        {
                                            multiplier = 1;
                                        }
                                        int accuracy = 0;
                                        // Accuracy is read from the fifth field only when
                                        // GrpAcctOrdType is FullQty and the field is
                                        // present. Otherwise accuracy stays 0.
                                        if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.FullQty && subAccount.Length > 4)
                                        {
                                            // A failed parse writes 0, so a non-numeric fifth
                                            // field also gives accuracy 0.
                                            int.TryParse(subAccount[4], out accuracy);
                                        }
                                        string multiplierType = "1";
                                        // The type is decided by the raw text, not the parsed
                                        // value. The text is type "2" when it contains a decimal
                                        // point, so "1.0" counts as type "2" while "1" is type
                                        // "1".
                                        if (subAccount[3].Contains("."))
                                            multiplierType = "2";
                                        else
                                            multiplierType = "1";

                                        string subAccountName = subAccountID;
                                        // The sub-account's name comes from the _accounts cache
                                        // when that account is found under
                                        // "{BrokerID}-{AccountID}". Otherwise the ID itself is
                                        // used as the name.
                                        if (this._accounts.TryGetValue(subBrokerID + "-" + subAccountID, out var tradingAccountNameCache))
                                        {
                                            subAccountName = tradingAccountNameCache.AccountName;
                                        }
                                        tradingAccount.SubAccounts.Add(new SubAccount { BrokerId = subBrokerID, AccountId = subAccountID, AccountName = subAccountName, AccountType = subAccountType, QtyOrMultiplier = multiplier, MultiplierType = multiplierType, Accuracy = accuracy, GrpAcctOrdType = tradingAccount.GrpAcctOrdType });
                                        // The group's MultiplierType is overwritten on each pass,
                                        // so it ends up as the last sub-account's type. A group
                                        // with no sub-accounts leaves it unset here.
                                        tradingAccount.MultiplierType = multiplierType;
                                    }
                                }
                                // Display type, symbol types and margin style are set for every
                                // entry, group or not. They are the same for all entries built
                                // from one item.
                                tradingAccount.DisplayAccountType = GetAccountDisplayType(item);
                                tradingAccount.SymbolTypeHashSet.UnionWith(GetSymbolTypeHashSet(item));
                                tradingAccount.MarginStyleType = item.GetStringItem("MarginStyleType");
                                list.Add(tradingAccount);
                            }
                        }
                    }
                }
            }
            return list;
        }
        #region QueryExecutionReport
        /// <summary>
        /// General report query without subscribe. 
        /// </summary>
        /// <param name="exchange"></param>
        /// <param name="txid"></param>
        public void QueryExecutionReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid)
        {
            // Queues an execution-report request on _reportStore. When the store is null, only a
            // warning is logged and no request is queued.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryExecutionReport[{1},{2},{3},{4}] txid[{5}] fail, _reportStore is null",
                    _shortID, exchange, symbolType, brokerId, accountId, txid));
                return;
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryExecutionReport[{1},{2},{3},{4}] txid[{5}]",
                _shortID, exchange, symbolType, brokerId, accountId, txid));
            ReportRequest request = new ReportRequest();
            request.Command = ReportCommand.ExecutionReportRequest;
            request.Exchange = exchange;
            request.SymbolType = symbolType;
            request.BrokerID = brokerId;
            request.Account = accountId;
            request.TxID = txid;
            ReportCommandContext context = new ReportCommandContext();
            // The context carries the request both as its Value and under the request's own
            // channel key.
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion

        #region QueryPosition
        /// <summary>
        /// 查詢部位
        /// </summary>
        /// <param name="txid"></param>
        public void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, bool bFromServer)
        {
            try
            {
                // With bFromServer set, the query goes straight to the trade API. Without it, the
                // other overload queues the query on _reportStore. Exceptions from either path are
                // logged and not rethrown.
                if (bFromServer)
                {
                    // 先判斷如果之前有查過，再一次查不到的適合，觸發筆數是0的訊息
                    if (string.IsNullOrEmpty(brokerId) || string.IsNullOrEmpty(accountId))
                    {
                        // With either ID missing, every account whose stored position count is 0
                        // gets OnPositionCount(key, 0) again. With both IDs given, only
                        // "{brokerId}-{accountId}" is checked. Accounts with a nonzero count are
                        // not notified here.
                        foreach (string key in dict_position_count.Keys)
                        {
                            if (dict_position_count.TryGetValue(key, out var count) && count == 0)
                            {
                                OnPositionCount?.Invoke(key, 0);
                            }
                        }
                    }
                    else
                    {
                        if (dict_position_count.TryGetValue(brokerId + "-" + accountId, out var count) && count == 0)
                        {
                            OnPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                        }
                    }

                    // The three position log maps are cleared before each server query, so entries
                    // from an earlier answer are dropped.
                    dict_rt_position_log_string.Clear();
                    dict_q_position_log_string.Clear();
                    dict_z_position_log_string.Clear();

                    // Request code 10 is sent with the given IDs. Empty IDs are passed through as
                    // they are.
                    _tradeApi.QueryAccountData(10, brokerId, accountId);
                    _logManager.Debug(this, $"[QueryPosition] QueryAccountData brokerId={brokerId} accountId={accountId}");
                }
                else
                {
                    QueryPosition(exchange, brokerId, accountId, symbols, txid);
                }
            }
            catch(Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// 查詢部位
        /// </summary>
        /// <param name="txid"></param>
        public void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid)
        {
            // Queues a position query on _reportStore. The zero-count notifications below run
            // before the request is queued.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryPosition[{1},{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, exchange, brokerId, accountId, txid));
                return;
            }
            // A null symbol set is logged as empty text. The set itself is passed on to the
            // request as it is, null included.
            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryPosition[{1},{2},{3}] txid[{4}] symbols[{5}]",
                _shortID, exchange, brokerId, accountId, txid, symbols == null ? "" : string.Join(",", symbols)));

            // 先判斷如果之前有查過，再一次查不到的適合，觸發筆數是0的訊息
            if (string.IsNullOrEmpty(brokerId) || string.IsNullOrEmpty(accountId))
            {
                foreach (string key in dict_position_count.Keys)
                {
                    if (dict_position_count.TryGetValue(key, out var count) && count == 0)
                    {
                        OnPositionCount?.Invoke(key, 0);
                    }
                }
            }
            else
            {
                if (dict_position_count.TryGetValue(brokerId + "-" + accountId, out var count) && count == 0)
                {
                    OnPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                }
            }
            // PositionType 0 is used here. QueryGrpAcctPosition, QueryStrategyPosition and
            // QuerySpreadPosition build the same command type with 1, 2 and 3.
            PositionRequestCommand request = new PositionRequestCommand();
            request.Exchange = exchange;
            request.Symbols = symbols;
            request.BrokerID = brokerId;
            request.AccountID = accountId;
            request.PositionType = 0;
            request.TxID = txid;
            PositionCommandStoreContext context = new PositionCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion

        #region QueryCombPosition
        /// <summary>
        /// 查詢組合部位
        /// </summary>
        /// <param name="txid"></param>
        public void QueryCombPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, bool bFromServer)
        {
            try
            {
                // Follows the same flow as QueryPosition, but on the combined-position counts and
                // OnCombPositionCount, and without clearing any log maps.
                if (bFromServer)
                {
                    // 先判斷如果之前有查過，再一次查不到的適合，觸發筆數是0的訊息
                    if (string.IsNullOrEmpty(brokerId) || string.IsNullOrEmpty(accountId))
                    {
                        foreach (var key in dict_combPosition_count.Keys)
                        {
                            if (dict_combPosition_count.TryGetValue(key, out var cnt) && cnt == 0)
                            {
                                OnCombPositionCount?.Invoke(key, 0);
                            }
                        }
                    }
                    else
                    {
                        if (dict_combPosition_count.TryGetValue(brokerId + "-" + accountId, out var cnt)&& cnt == 0)
                        {
                            OnCombPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                        }
                    }


                    // The request code depends on TCTradeAPI_is_ready: 11 when the flag is set,
                    // and 8 otherwise.
                    if (TCTradeAPI_is_ready)
                    {
                        _tradeApi.QueryAccountData(11, brokerId, accountId);
                        _logManager.Debug(this, $"[QueryCombPosition] QueryAccountData 11 brokerId={brokerId} accountId={accountId}");
                    }
                    else
                    {
                        _tradeApi.QueryAccountData(8, brokerId, accountId);
                        _logManager.Debug(this, $"[QueryCombPosition] QueryAccountData 8 brokerId={brokerId} accountId={accountId}");
                    }
                }
                else
                {
                    QueryCombPosition(exchange, brokerId, accountId, symbols, txid);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 查詢組合部位
        /// </summary>
        /// <param name="txid"></param>
        public void QueryCombPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid)
        {
            // Mirrors the store-based QueryPosition overload, but builds a
            // CombPositionRequestCommand, still with PositionType 0, and reports zero counts
            // through OnCombPositionCount.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryCombPosition[{1},{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, exchange, brokerId, accountId, txid));
                return;
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryCombPosition[{1},{2},{3}] txid[{4}] symbols[{5}]",
                _shortID, exchange, brokerId, accountId, txid, symbols == null ? "" : string.Join(",", symbols)));

            // 先判斷如果之前有查過，再一次查不到的適合，觸發筆數是0的訊息
            if (string.IsNullOrEmpty(brokerId) || string.IsNullOrEmpty(accountId))
            {
                foreach (var key in dict_combPosition_count.Keys)
                {
                    if (dict_combPosition_count.TryGetValue(key, out var cnt) && cnt == 0)
                    {
                        OnCombPositionCount?.Invoke(key, 0);
                    }
                }
            }
            else
            {
                if (dict_combPosition_count.TryGetValue(brokerId + "-" + accountId, out var cnt) && cnt == 0)
                {
                    OnCombPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                }
            }

            CombPositionRequestCommand request = new CombPositionRequestCommand();
            request.Exchange = exchange;
            request.Symbols = symbols;
            request.BrokerID = brokerId;
            request.AccountID = accountId;
            request.PositionType = 0;
            request.TxID = txid;
            PositionCommandStoreContext context = new PositionCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion

        #region QueryGrpAcctPosition
        /// <summary>
        /// 查群組合併部位
        /// </summary>
        /// <param name="txid"></param>
        public void QueryGrpAcctPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid)
        {
            // Unlike QueryPosition, this raises no zero-count notification before queuing. The
            // request is built like the plain position query except for PositionType 1.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryGrpAcctPosition[{1},{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, exchange, brokerId, accountId, txid));
                return;
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryGrpAcctPosition[{1},{2},{3}] txid[{4}]",
                _shortID, exchange, brokerId, accountId, txid));
            PositionRequestCommand request = new PositionRequestCommand();
            request.Exchange = exchange;
            request.Symbols = symbols;
            request.BrokerID = brokerId;
            request.AccountID = accountId;
            request.PositionType = 1;// 查群組合併部位
            request.TxID = txid;
            PositionCommandStoreContext context = new PositionCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion

        #region QueryStrategyPosition
        /// <summary>
        /// Queues a strategy position query in which the strategy ID travels in AccountID, Exchange
        /// and BrokerID are empty, and PositionType is 2. No zero-count notification is raised.
        /// </summary>
        public void QueryStrategyPosition(string StrategyID, HashSet<string> symbols, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryStrategyPosition[{1}] txid[{2}] fail, _reportStore is null",
                    _shortID, StrategyID, txid));
                return;
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryStrategyPosition StrategyID[{1}] txid[{2}]",
                _shortID, StrategyID, txid));
            PositionRequestCommand request = new PositionRequestCommand();
            request.Exchange = "";
            request.Symbols = symbols;
            request.BrokerID = "";
            request.AccountID = StrategyID;
            request.PositionType = 2;// 疊單
            request.TxID = txid;
            PositionCommandStoreContext context = new PositionCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion

        #region QuerySpreadPosition
        /// <summary>
        /// Queues a spread position query with PositionType 3 and empty Exchange and BrokerID.
        /// AccountID is not assigned here, so it keeps the command's default.
        /// </summary>
        public void QuerySpreadPosition(HashSet<string> symbols, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QuerySpreadPosition txid[{1}] fail, _reportStore is null",
                    _shortID, txid));
                return;
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService QuerySpreadPosition txid[{1}]",
                _shortID, txid));
            PositionRequestCommand request = new PositionRequestCommand();
            request.Exchange = "";
            request.Symbols = symbols;
            request.BrokerID = "";
            request.PositionType = 3; // 價差
            request.TxID = txid;
            PositionCommandStoreContext context = new PositionCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion

        #region QueryMargin
        /// <summary>
        /// Queues a MarginRequest command with no callback. Unlike the other queries, nothing is
        /// logged when the request is queued.
        /// </summary>
        public void QueryMargin(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryMargin[{1},{2}] txid[{3}] fail, _reportStore is null",
                    _shortID, brokerId, accountId, txid));
                return;
            }
            MarginRequestCommand request = new MarginRequestCommand();
            request.CommandType = MarginCommandType.MarginRequest;
            request.BrokerID = brokerId;
            request.AccountID = accountId;
            request.TxID = txid;
            MarginCommandStoreContext context = new MarginCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }

        /// <summary>
        /// Works like the other overload, but the command type is MarginQuery, and the callback is
        /// converted by Convert and attached to the request.
        /// </summary>
        public void QueryMargin(string brokerId, string accountId, string txid, Action<BalanceMargin> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryMargin[{1},{2}] txid[{3}] fail, _reportStore is null",
                    _shortID, brokerId, accountId, txid));
                return;
            }
            MarginRequestCommand request = new MarginRequestCommand();
            request.CommandType = MarginCommandType.MarginQuery;
            request.BrokerID = brokerId;
            request.AccountID = accountId;
            request.TxID = txid;
            request.Callback = Convert(callback);
            MarginCommandStoreContext context = new MarginCommandStoreContext();
            context.Key = request.ToChannelKey();
            context.Value = request;
            _reportStore.Feed(context);
        }
        #endregion
    }
}
