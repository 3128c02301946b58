/*
 * Works out how many units an account may open, sends trade-cost and order re-query requests,
 * handles their general-query replies, and caches incoming reports and positions.
 * QueryCanOpenVolume answers with UpdateCanOpenVolume, using cached balance-margin equity and
 * price, or by publishing a used-margin topic request and recording the caller's txid in
 * _WaitMarginTopic. DoCheckTradeCost sends a CheckTradeCost query tagged with a new GUID.
 * _tradeApi_OnGeneralQueryReturn turns that reply, ReQueryOrder replies and cover-quantity replies
 * into framework messages, error dialogs and cleanup of pending-request lists and timers. The
 * Store methods write fills, executions, spread and sliced reports and positions into shared
 * dictionaries while holding the matching writer lock.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using TCTradeWrapperAPILib;
using System.Diagnostics;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using I4Framework;
using TCoreAPI;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static I4Framework.Define;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains.Services;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Gives no return value: the result goes out through UpdateCanOpenVolume(bstype, qty,
        /// txid), or later through the margin topic reply. An unknown account, a non-positive price
        /// on a buy, or missing balance data ends the call with no update, so the caller hears
        /// nothing for that txid.
        /// </summary>
        public void QueryCanOpenVolume(string brokerId, string accountId, string symbol, string txid, BSType bstype, decimal price)
        {
            try
            {
                //2023/11/08: 帶入查可開參數之前，log客戶口
                _logManager.Info($"[QueryCanOpenVolume] brokerId:{brokerId}, accountId:{accountId}, symbol:{symbol}, txid:{txid}, bstype:{bstype}, price:{price}");

                // Account key format is "broker-account", for example "B1-A9". DoCheckTradeCost
                // and StorePosition build broker-account keys the same way.
                string acckey = string.Format("{0}-{1}", brokerId, accountId);
                if (!_accounts.ContainsKey(acckey))
                    return;

                TradingAccount acc = _accounts[acckey];
                // The parsed SymbolType picks the branch. Option orders on either side and Futopt
                // sells take the margin path, Futopt buys use price times point value, and stocks
                // use price or the held position.
                SimpleTCSymbol simpleTCSymbol = new SimpleTCSymbol(symbol);

                if (simpleTCSymbol.SymbolType == SymbolType.Option ||
                    (simpleTCSymbol.SymbolType == SymbolType.Futopt && bstype == BSType.Sell))
                {
                    decimal Margin = decimal.Zero; // 2023/09/08: 改為使用 交易客戶端 有提供的商品保證金計算
                    // Topic id has the form symbol@broker:login:account. For example symbol "S1",
                    // broker "B1", login "L1" and account "A9" give "S1@B1:L1:A9".
                    string qid = string.Format("{0}@{1}:{2}:{3}", symbol, brokerId, acc.LoginId, acc.AccountId);

                    bool useNewMargin = true;

                    // The txid is stored under qid before publishing, so a reply that comes back
                    // quickly already finds its entry. A second query for the same qid before the
                    // reply overwrites the earlier txid.
                    _WaitMarginTopic[qid] = txid;
                    if (useNewMargin)
                    {
                        _logManager.Debug(this, string.Format("[QueryCanOpenVolume] TopicPublish TRADE.USEDMARGIN {0}", qid));
                        // No quantity is computed here. The count for this path is not produced in
                        // this call.
                        _tradeApi.TopicPublish("TRADE.USEDMARGIN", 1, qid, null);
                    }
                    else
                    {
                        _MarginLock.AcquireReaderLock(-1);
                        KeyValuePair<string, Dictionary<string, BalanceMargin>> kvp = _balMargins.FirstOrDefault(p => { return p.Key == acckey; });
                        _MarginLock.ReleaseReaderLock();

                        if (kvp.Value != null)
                        {
                            decimal ExcessEquity;
                            decimal.TryParse(kvp.Value.FirstOrDefault().Value.ExcessEquity, out ExcessEquity);

                            if (ExcessEquity > decimal.Zero && Margin > decimal.Zero)
                            {
                                long nQty = (long)(ExcessEquity / Margin);
                                _logManager.Debug(this, $"[QueryCanOpenVolume] txid={txid} ExcessEquity={ExcessEquity.ToString()} Margin={Margin.ToString()} qty={nQty.ToString()}");

                                UpdateCanOpenVolume(bstype, nQty, txid);
                            }
                            else
                                if (Margin == long.MinValue)
                            {
                                UpdateCanOpenVolume(bstype, long.MinValue, txid);
                            }
                            else
                            {
                                UpdateCanOpenVolume(bstype, -1, txid);
                            }
                        }
                    }
                }
                else if (simpleTCSymbol.SymbolType == SymbolType.Futopt && bstype == BSType.Buy)
                {
                    if (price > decimal.Zero)
                    {
                        // The reader lock covers only the lookup, which scans _balMargins for the
                        // account key. If the key is missing, the default pair has a null Value,
                        // which the next check rejects.
                        _MarginLock.AcquireReaderLock(-1);
                        KeyValuePair<string, Dictionary<string, BalanceMargin>> kvp = _balMargins.FirstOrDefault(p => { return p.Key == acckey; });
                        _MarginLock.ReleaseReaderLock();

                        if (kvp.Value != null)
                        {
                            decimal ExcessEquity;
                            // Only the first BalanceMargin entry of the account is read. An
                            // ExcessEquity string that cannot be parsed leaves 0, which gives a
                            // quantity of 0.
                            decimal.TryParse(kvp.Value.FirstOrDefault().Value.ExcessEquity, out ExcessEquity);

                            decimal weightValue;
                            // Point value comes from the instrument info. If it cannot be parsed,
                            // 1 is used, so the price alone is the divisor.
                            if (!decimal.TryParse(Util.GetInstrumentInfo(symbol).PointValue, out weightValue))
                            {
                                weightValue = decimal.One;
                            }

                            // The quotient is checked before the cast, because casting a decimal
                            // larger than long.MaxValue to long throws. Example: equity 100000,
                            // price 50, point value 200 gives 100000/10000 = 10. A quotient of
                            // 10.9 truncates to 10.
                            if ((ExcessEquity / (price * weightValue)) < long.MaxValue)
                            {
                                long nQty = (long)(ExcessEquity / (price * weightValue));

                                _logManager.Debug(this, $"[QueryCanOpenVolume] txid={txid} ExcessEquity ={ExcessEquity.ToString()} Price-={price.ToString()} Weight={weightValue.ToString()} qty={nQty.ToString()}");

                                UpdateCanOpenVolume(bstype, nQty, txid);
                            }
                            else
                            {
                                UpdateCanOpenVolume(bstype, long.MaxValue, txid);
                            }

                            // Returns once an update has been sent. When no balance entry exists,
                            // control falls out of the branch with no update.
                            return;
                        }
                    }
                }
                else if (simpleTCSymbol.SymbolType == SymbolType.Stock)
                {
                    // Stock buy: shares = excess equity / price, truncated. Example: 5000 / 37 =
                    // 135.13, so 135 is reported.
                    if (bstype == BSType.Buy)
                    {
                        if (price > decimal.Zero)
                        {
                            _MarginLock.AcquireReaderLock(-1);
                            KeyValuePair<string, Dictionary<string, BalanceMargin>> kvp = _balMargins.FirstOrDefault(p => { return p.Key == acckey; });
                            _MarginLock.ReleaseReaderLock();

                            if (kvp.Value != null)
                            {
                                decimal ExcessEquity;
                                decimal.TryParse(kvp.Value.FirstOrDefault().Value.ExcessEquity, out ExcessEquity);

                                if ((ExcessEquity / price) < long.MaxValue)
                                {
                                    UpdateCanOpenVolume(bstype, (long)(ExcessEquity / price), txid);
                                }
                                else
                                {
                                    UpdateCanOpenVolume(bstype, long.MaxValue, txid);
                                }

                                return;
                            }
                        }
                    }
                    else
                    {
                        // Stock sell: the quantity is the available long position for this exact
                        // symbol, or 0 if none is cached.
                        long Qty = GetStockCanSellVolume(brokerId, accountId, symbol);
                        UpdateCanOpenVolume(bstype, Qty, txid);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged, so no UpdateCanOpenVolume is sent for this txid.
                _logManager.Error("OrderServices Error QueryCanOpenVolume:" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the GUID that tags the request, or null when the check is switched off or the
        /// order is not a new order with a positive quantity, symbol, broker and account. The reply
        /// is matched by this ID in _tradeApi_OnGeneralQueryReturn and sent on as the
        /// CheckTradeCostResult message.
        /// </summary>
        public string DoCheckTradeCost(OrderData od)
        {
            string id = null;

            // The app-wide setting EnableCheckTradeCost must be "1"; its default of "0" turns the
            // check off.
            if (Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0") == "1"
                && od.OpenClose == OpenCloseType.New && od.OrderQty > 0
                && string.IsNullOrEmpty(od.Symbol) == false
                && string.IsNullOrEmpty(od.BrokerId) == false
                && string.IsNullOrEmpty(od.AccountId) == false
                && _tradeApi != null)
            {
                string price = od.DisplayPrice;
                decimal dPrice;
                // A display price that does not parse as a decimal is sent as "0". A valid one is
                // sent exactly as displayed, not in its parsed form.
                if (!decimal.TryParse(od.DisplayPrice, out dPrice))
                {
                    price = "0";
                }
                // Market and StopMarket map to 1. Limit, StopLimit, MTL and MOO map to 2. Any
                // other order type is sent as its raw enum number.
                int Ordertype = (int)od.OrderType;
                if (Ordertype == (int)OrderType.Market || Ordertype == (int)OrderType.StopMarket)
                {
                    Ordertype = 1;
                }
                else if (Ordertype == (int)OrderType.Limit || Ordertype == (int)OrderType.StopLimit)
                {
                    Ordertype = 2;
                }
                else if (Ordertype == (int)OrderType.MTL || Ordertype == (int)OrderType.MOO)
                {
                    Ordertype = 2;
                }
                // Given the condition above, this is always the numeric value of
                // OpenCloseType.New.
                int potion = (int)od.OpenClose;

                id = Guid.NewGuid().ToString();
                // Fields are joined as a query string, for example
                // "SYMBOL=S1&VOLUME=3&ORDERTYPE=2&TIMEINFORCE=0&PRICE=10.5&POSITIONEFFECT=..&ID=<guid>".
                // The reply handler reads the ID back.
                string param = "SYMBOL=" + od.Symbol + "&VOLUME=" + od.OrderQty.ToString() + "&ORDERTYPE=" + Ordertype.ToString() + "&TIMEINFORCE=" + ((int)od.TimeInForce).ToString() + "&PRICE=" + price + "&POSITIONEFFECT=" + potion.ToString() + "&ID=" + id;

                int dwAPIType = 1;
                // The account mask uses the same "broker-account" form as the account keys.
                _tradeApi.GeneralQuery(dwAPIType, "CheckTradeCost", param, 1, od.BrokerId + "-" + od.AccountId);

                _logManager.Debug(this, $"[DoCheckTradeCost] GeneralQuery queryName=CheckTradeCost param={param} accMask={od.BrokerId + "-" + od.AccountId}");
            }
            return id;
        }

        /// <summary>
        /// 計算庫存可沖銷的量
        /// </summary>
        protected long GetStockCanSellVolume(string brokerId, string accountId, string symbol)
        {
            // Returns 0 when no cached position matches.
            long vol = 0;

            string[] splits = symbol.Split('.');
            // The symbol must have at least three dot-separated parts; the third part is wrapped
            // in parentheses. Example: "A.B.C.D" with broker "B1" and account "A9" gives the key
            // "(C)B1-A9".
            string stockKey = string.Format("({0}){1}-{2}", splits[2], brokerId, accountId);

            Position sPosition = null;

            _PositionLock.AcquireReaderLock(-1);

            try
            {
                if (_positions.ContainsKey(stockKey))
                {
                    // Scans the account's positions for an exact symbol match; the first match
                    // found supplies LongAvailable.
                    foreach (KeyValuePair<string, Position> kvp in _positions[stockKey])
                    {
                        if (symbol == kvp.Value.Symbol)
                        {
                            sPosition = kvp.Value;
                            try
                            {
                                vol = sPosition.LongAvailable;
                                break;
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            // The reader lock is released after both try blocks, so errors inside the lookup are
            // logged rather than passed to the caller.
            _PositionLock.ReleaseReaderLock();

            return vol;
        }

        /// <summary>
        /// Every reply is first forwarded to OnGeneralQueryReturn subscribers unchanged. Then
        /// CheckTradeCost, ReQueryOrder and the three cover-quantity names get their own handling;
        /// other query names are ignored.
        /// </summary>
        private void _tradeApi_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            if (OnGeneralQueryReturn != null)
            {
                OnGeneralQueryReturn(lIndex, strQueryName, varQueryResult);
            }

            if (strQueryName == "CheckTradeCost")
            {
                string varStr = null;

                if (varQueryResult != null)
                {
                    varStr = varQueryResult.ToString();
                }
                _logManager.Debug(this, $"[TradeApi_OnGeneralQueryReturn] {lIndex.ToString()} {strQueryName} {varStr}");

                // A reply that starts with "ERROR", in any letter case, is only logged. Otherwise
                // it must be a JSON object with ID, RESULT and optionally NOTICE.
                if (!varStr.ToUpper().StartsWith("ERROR"))
                {
                    object o = JsonConvert.DeserializeObject(varStr);
                    if (o != null)
                    {
                        #region new  
                        JObject res = o as JObject;
                        string sGUID = "";
                        string sResult = "";
                        string sNotice = "";

                        if (res["ID"] != null)
                        {
                            sGUID = res["ID"].ToString();
                        }
                        if (res["RESULT"] != null)
                        {
                            sResult = res["RESULT"].ToString();
                        }
                        if (res["NOTICE"] != null)
                        {
                            sNotice = res["NOTICE"].ToString();
                        }

                        // Both ID and RESULT are needed. The message data is "id,result,notice",
                        // for example "g1,R1," when NOTICE is absent.
                        if (!string.IsNullOrEmpty(sGUID) && !string.IsNullOrEmpty(sResult))
                        {
                            Func.SendMessage(this, MessageType.Global_Action, sGUID + "," + sResult + "," + sNotice, "CheckTradeCostResult");
                            return;
                        }
                        #endregion
                    }
                }
            }
            else
            {
                switch (strQueryName)
                {
                    case "ReQueryOrder":
                        string varStr = null;
                        if (varQueryResult != null)
                        {
                            varStr = varQueryResult.ToString();
                        }
                        _logManager.Debug(this, $"[TradeApi_OnGeneralQueryReturn] {lIndex.ToString()} {strQueryName} {varStr}");

                        // Errors are handled only for lIndex 32, which uses the combination list
                        // and timer, and lIndex 1, which uses the plain order list. An error with
                        // any other lIndex is only logged.
                        if (varStr.ToUpper().StartsWith("ERROR"))
                        {
                            if (lIndex == 32)//組合
                            {
                                Func.SendMessage(this, MessageType.Global_Action, varStr, "ReQueryOrder_Error_Comb");

                                if (!string.IsNullOrEmpty(varStr))
                                {
                                    // After upper-casing, the "ERROR:" prefix is removed. For
                                    // example "error:-400;B1-A9" becomes "-400;B1-A9": the leading
                                    // code selects the resource text
                                    // GeneralQueryReturn.Error.-400, and the part after ';'
                                    // ("B1-A9") is shown above it. A code that matches none of the
                                    // checks keeps the initial header text, so msg stays
                                    // non-empty.
                                    string varResultString = varStr.ToUpper().Replace("ERROR:", "");
                                    string msg = "查询组合回报:" + System.Environment.NewLine;

                                    if (varResultString.StartsWith("0"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.0", "查无资料").ToString();
                                    else if (varResultString.StartsWith("-300"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.-300", "未支援此功能").ToString();
                                    else if (varResultString.StartsWith("-400"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.-400", "查询逾时").ToString();
                                    else if (varResultString.StartsWith("-500"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.-500", "柜台查询逾时/失败，请稍候再试").ToString();

                                    string broker_acc = "";
                                    string[] msgs = varResultString.Split(';');
                                    if (msgs.Length > 1)
                                    {
                                        broker_acc = msgs[1];
                                    }

                                    if (msg != "")
                                    {
                                        // WPF windows must be created on the dispatcher thread, so
                                        // the dialog is queued there and this handler does not
                                        // wait for it. Any exception while showing it is
                                        // swallowed.
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                            try
                                            {
                                                DialogWindow window = new DialogWindow(false);
                                                if (!string.IsNullOrEmpty(broker_acc))
                                                {
                                                    msg = broker_acc + System.Environment.NewLine + msg;
                                                }
                                                window.txtBlock1.Text = msg;
                                                window.btn_no.Visibility = Visibility.Collapsed;

                                                window.Owner = Application.Current.MainWindow;
                                                // A main window shorter than 100 pixels cannot serve
                                                // as a placement reference, so the dialog is centred
                                                // on the screen instead.
                                                if (Application.Current.MainWindow.ActualHeight < 100)
                                                {
                                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }

                                                window.ShowDialog();
                                            }
                                            catch (Exception ex)
                                            {

                                            }

                                        }));
                                    }
                                }

                                // list_ReQueryOrder_Comb acts as a queue of outstanding
                                // combination re-queries. Each reply, error or success, removes
                                // one entry. When the last one goes, the reload timer is disposed
                                // and ReQueryOrder_OK_Comb is sent, even if that last reply was an
                                // error.
                                if (list_ReQueryOrder_Comb.Count > 0)
                                {
                                    list_ReQueryOrder_Comb.RemoveAt(0);

                                    if (list_ReQueryOrder_Comb.Count == 0)
                                    {
                                        if (reloadTimer_queryCombReport != null)
                                        {
                                            reloadTimer_queryCombReport.Dispose();
                                            reloadTimer_queryCombReport = null;
                                        }
                                        Func.SendMessage(this, MessageType.Global_Action, varStr, "ReQueryOrder_OK_Comb");
                                    }
                                }
                            }
                            else if (lIndex == 1)
                            {
                                Func.SendMessage(this, MessageType.Global_Action, varStr, "ReQueryOrder_Error");

                                if (!string.IsNullOrEmpty(varStr))
                                {
                                    string varResultString = varStr.ToUpper().Replace("ERROR:", "");
                                    string msg = "查询回报:" + System.Environment.NewLine;

                                    if (varResultString.StartsWith("0"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.0", "查无资料").ToString();
                                    else if (varResultString.StartsWith("-300"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.-300", "未支援此功能").ToString();
                                    else if (varResultString.StartsWith("-400"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.-400", "查询逾时").ToString();
                                    else if (varResultString.StartsWith("-500"))
                                        msg = Func.GetResource("GeneralQueryReturn.Error.-500", "柜台查询逾时/失败，请稍候再试").ToString();

                                    string broker_acc = "";
                                    string[] msgs = varResultString.Split(';');
                                    if (msgs.Length > 1)
                                    {
                                        broker_acc = msgs[1];
                                    }

                                    if (msg != "")
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                            try
                                            {
                                                DialogWindow window = new DialogWindow(false);
                                                if (!string.IsNullOrEmpty(broker_acc))
                                                {
                                                    msg = broker_acc + System.Environment.NewLine + msg;
                                                }
                                                window.txtBlock1.Text = msg;
                                                window.btn_no.Visibility = Visibility.Collapsed;

                                                window.Owner = Application.Current.MainWindow;
                                                if (Application.Current.MainWindow.ActualHeight < 100)
                                                {
                                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }

                                                window.ShowDialog();
                                            }
                                            catch (Exception ex)
                                            {

                                            }

                                        }));
                                    }
                                }

                                // The plain re-query list is drained the same way. Emptying it
                                // also disposes its timer, sends ReQueryOrder_OK and resets the
                                // reports.
                                if (list_ReQueryOrder.Count > 0)
                                {
                                    list_ReQueryOrder.RemoveAt(0);

                                    if (list_ReQueryOrder.Count == 0)
                                    {
                                        if (reloadTimer_queryOrder != null)
                                        {
                                            reloadTimer_queryOrder.Dispose();
                                            reloadTimer_queryOrder = null;
                                        }
                                        Func.SendMessage(this, MessageType.Global_Action, varStr, "ReQueryOrder_OK");
                                        Func.SystemLogger(LogStatus.INFO, this, "[OnFrameworkMessageEx] ReQueryOrder_OK --> trigger OnReportReset");
                                        // The report reset runs only once, after the last
                                        // outstanding plain re-query has answered.
                                        TradeAPI_OnReportReset();
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (lIndex == 32)
                            {
                                if (list_ReQueryOrder_Comb.Count > 0)
                                {
                                    list_ReQueryOrder_Comb.RemoveAt(0);

                                    // A successful combination reply is comma-separated, and its
                                    // second field is a broker-account key. For "x,B1-A9",
                                    // broker_id is "B1" and acc is "A9". Only the first '-'
                                    // separates the two: "B1-A-9" gives "A-9". That account's
                                    // combination report data is then requested again.
                                    string[] strResults = varStr.Split(',');
                                    if (strResults.Length > 1)
                                    {
                                        string acckey = strResults[1];
                                        string broker_id = acckey.Split('-')[0];
                                        string acc = acckey.Replace(broker_id + "-", "");
                                        QueryCombReportData(broker_id, acc, "", false);
                                    }

                                    if (list_ReQueryOrder_Comb.Count == 0)
                                    {
                                        if (reloadTimer_queryCombReport != null)
                                        {
                                            reloadTimer_queryCombReport.Dispose();
                                            reloadTimer_queryCombReport = null;
                                        }
                                        Func.SendMessage(this, MessageType.Global_Action, varStr, "ReQueryOrder_OK_Comb");
                                    }
                                }
                            }
                            else
                            {
                                // Every successful reply with an lIndex other than 32 drains the
                                // plain list. This differs from the error path, which handles only
                                // lIndex 1.
                                if (list_ReQueryOrder.Count > 0)
                                {
                                    list_ReQueryOrder.RemoveAt(0);

                                    if (list_ReQueryOrder.Count == 0)
                                    {
                                        if (reloadTimer_queryOrder != null)
                                        {
                                            reloadTimer_queryOrder.Dispose();
                                            reloadTimer_queryOrder = null;
                                        }
                                        Func.SendMessage(this, MessageType.Global_Action, varStr, "ReQueryOrder_OK");
                                        Func.SystemLogger(LogStatus.INFO, this, "[OnFrameworkMessageEx] ReQueryOrder_OK --> trigger OnReportReset");
                                        TradeAPI_OnReportReset();
                                    }
                                }
                            }
                        }
                        break;
                    case "CoverQty":
                    case "COVER_QTY":
                    case "COVER_QTY_UPDATE":
                        // The three cover-quantity names share one path. A JSON object that has
                        // both ACCOUNT and Data is forwarded as its raw text in the
                        // UpdateEnableCoverQty message. Here the "ERROR:" prefix test is
                        // case-sensitive.
                        _logManager.Debug(this, $"[TradeApi_OnGeneralQueryReturn] strQueryName={strQueryName} strParam={varQueryResult.ToString()}");

                        try
                        {
                            if (!varQueryResult.ToString().StartsWith("ERROR:"))
                            {
                                object o = JsonConvert.DeserializeObject(varQueryResult.ToString());
                                if (o != null)
                                {
                                    JObject detailObj = o as JObject;
                                    if (detailObj != null)
                                    {
                                        if (detailObj != null && detailObj["ACCOUNT"] != null && detailObj["Data"] != null)
                                        {
                                            Func.SendMessage(this, MessageType.Global_Action, varQueryResult.ToString(), "UpdateEnableCoverQty");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Acts only on the "I4_SystemReady" group. After a 400 ms delay, a continuation connects
        /// the trade API unless silent mode is on, waits 100 ms, then connects the advanced trade
        /// API to the stored host address (default ".") under _systemName_. Failures are logged,
        /// not rethrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            Logger.Debug(this, $"[OnFrameworkMessageEx] Group={Group?.ToString()}");
            if (Group.ToString() == "I4_SystemReady")
            {
                Task.Delay(400).ContinueWith(x => {
                    try
                    {
                        if (!bSilentMode)
                        {
                            Logger.Debug(this, $"[OnFrameworkMessageEx] Group={Group?.ToString()} do QuoteAPI Connect");
                            Connect(_tradeApi);
                        }
                        else
                        {
                            Logger.Debug(this, $"[OnFrameworkMessageEx] Group={Group?.ToString()} bSilentMode={bSilentMode.ToString()} --> do not connect");
                        }

                        Thread.Sleep(100);
                        if (_tradeAdvAPI != null)
                        {
                            Logger.Debug(this, $"[OnFrameworkMessageEx] Group={Group?.ToString()} do TradeAdvAPI Connect");
                            int iRet = _tradeAdvAPI.Connect(Func.GetAppGlobalPermanentData(GET_TCHOSTADDRESS, ".").ToString(), _systemName_);
                            _logManager.Info(string.Format("[{0}] TCTradeAdvAPI Connect result[{0}], {1}", iRet, _systemName_));
                        }
                        else
                        {
                            Logger.Debug(this, $"[OnFrameworkMessageEx] Group={Group?.ToString()} _tradeAdvAPI is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                });
            }
        }

        /// <summary>
        /// A fill is stored under its ReportID in the all-reports map and in its account's map, and
        /// its key is passed to Touch on the ordered list. A later fill with the same ReportID
        /// replaces the earlier one.
        /// </summary>
        private void StoreFilledReport(FilledReport filled)
        {
            try
            {
                string accKey = filled.ToAccountKey();

                string rptKey = filled.ReportID;

                _FillReportLock.AcquireWriterLock(-1);

                if (!_filledReports.ContainsKey(accKey))
                    _filledReports[accKey] = new Dictionary<string, FilledReport>();

                _filledReport_all[rptKey] = filled;
                _filledReports[accKey][rptKey] = filled;

                _filledReport_list_all.Touch(rptKey);
            }
            finally
            {
                _FillReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The report key comes from ToReportKey, falling back to ReportID. A report with neither
        /// key is dropped before the lock is taken, which is why the finally block checks
        /// IsWriterLockHeld before releasing.
        /// </summary>
        private void StoreExecutionReport(ExecutionReport execution)
        {
            try
            {
                string accKey = execution.ToAccountKey();

                string rptKey = execution.ToReportKey();

                
                if (string.IsNullOrEmpty(rptKey))
                    rptKey = execution.ReportID;
                if (string.IsNullOrEmpty(rptKey))
                {
                    return;
                }

                _ExecReportLock.AcquireWriterLock(-1);

                // The per-account map and the per-account key list are created together, so later
                // code can index both without further checks.
                if (!_executionReport.ContainsKey(accKey))
                {
                    _executionReport[accKey] = new Dictionary<string, ExecutionReport>();
                    _executionReport_list[accKey] = new List<string>();
                }

                if (_executionReport[accKey].ContainsKey(rptKey))
                    _executionReport[accKey][rptKey] = execution;
                else
                    _executionReport[accKey].Add(rptKey, execution);

                _executionReport_all[rptKey] = execution;

                // Removing then adding moves the key to the end, so each list has no duplicates
                // and is ordered by latest update. Example: updating "a" in [a,b,c] gives [b,c,a].
                _executionReport_list[accKey].Remove(rptKey);
                _executionReport_list[accKey].Add(rptKey);

                _executionReport_list_all.Remove(rptKey);
                _executionReport_list_all.Add(rptKey);
            }
            finally
            {
                if (_ExecReportLock.IsWriterLockHeld)
                    _ExecReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The lock is taken before the key is worked out, so the early return for a keyless report
        /// still releases the lock in finally.
        /// </summary>
        private void StoreSpreadReport(SpreadReport spreadReport)
        {
            try
            {
                _SpreadReportLock.AcquireWriterLock(-1);

                string rptKey = spreadReport.ToReportKey();
                if (string.IsNullOrEmpty(rptKey))
                    rptKey = spreadReport.ReportID;
                if (string.IsNullOrEmpty(rptKey))
                {
                    return;
                }

                // Spread reports are kept only in the all-reports map and list, not per account.
                // The list uses the same move-to-end ordering.
                _spreadReport_all[rptKey] = spreadReport;
                _spreadReport_list_all.Remove(rptKey);
                _spreadReport_list_all.Add(rptKey);
            }
            finally
            {
                _SpreadReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Same storage pattern as spread reports, with its own lock, map and list.
        /// </summary>
        private void StoreSlicedReport(SlicedReport slicedReport)
        {
            try
            {
                _SlicedReportLock.AcquireWriterLock(-1);

                string rptKey = slicedReport.ToReportKey();
                if (string.IsNullOrEmpty(rptKey))
                    rptKey = slicedReport.ReportID;
                if (string.IsNullOrEmpty(rptKey))
                {
                    return;
                }

                _slicedReport_all[rptKey] = slicedReport;
                _slicedReport_list_all.Remove(rptKey);
                _slicedReport_list_all.Add(rptKey);
            }
            finally
            {
                _SlicedReportLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Routes a position by iUpdateType to one of several dictionaries. It returns the stored
        /// instance, which may be an existing object merged with update(), or null when the
        /// position is rejected, the account is unknown or an exception occurs.
        /// </summary>
        private Position StorePosition(Position position)
        {
            Position storedPos = null;
            _PositionLock.AcquireWriterLock(-1);
            try
            {
                string accKey = position.ToAccountKey();
                string pos_key = position.Key;

                // Account ID and symbol are required, except for iUpdateType 36.
                if ((Utility.IsNullOrEmpty(position.AccountID) || Utility.IsNullOrEmpty(position.Symbol)) && position.iUpdateType != 36)
                {
                    return null;
                }

                // A position whose Exchange is "warn" is dropped without being stored.
                if (position.Exchange == "warn")
                    return null;
                
                {
                    string brokeraccKey = position.BrokerID + "-" + position.AccountID;
                    // iUpdateType 34 is keyed by AccountID alone rather than by the position's
                    // account key, and merges into any existing entry.
                    if (position.iUpdateType == 34)
                    {
                        accKey = position.AccountID;
                        if (!_strategypositions.ContainsKey(accKey))
                        {
                            _strategypositions[accKey] = new Dictionary<string, Position>();
                        }
                        if (_strategypositions[accKey].ContainsKey(pos_key))
                        {
                            _strategypositions[accKey][pos_key].update(position);
                        }
                        else
                        {
                            _strategypositions[accKey].Add(pos_key, position);
                        }

                        storedPos = _strategypositions[accKey][pos_key];
                    }
                    else if (position.iUpdateType == 36)
                    {
                        // iUpdateType 36 replaces the entry under pos_key outright, with no merge.
                        _spreadpositions[pos_key] = position;
                        storedPos = _spreadpositions[pos_key];
                    }
                    else if (position.iUpdateType == 35)
                    {
                        // iUpdateType 35 is keyed "account:symbol", for example "A9:S1". Data is
                        // merged into a SimPosition whose Symbol is then overwritten with that
                        // combined key.
                        accKey = string.Format("{0}:{1}", position.AccountID, position.Symbol);
                        if (!_simPositions.ContainsKey(accKey))
                        {
                            _simPositions[accKey] = new SimPosition();
                        }
                        _simPositions[accKey].update(position);
                        _simPositions[accKey].Symbol = accKey;
                        storedPos = _simPositions[accKey];
                    }
                    else if (_accounts.ContainsKey(brokeraccKey))
                    {
                        if (position.iUpdateType == 33)
                        {
                            if (!_grpacctpositions.ContainsKey(accKey))
                            {
                                _grpacctpositions[accKey] = new Dictionary<string, Position>();
                            }
                            if (_grpacctpositions[accKey].ContainsKey(pos_key))
                            {
                                _grpacctpositions[accKey][pos_key].update(position);
                            }
                            else
                            {
                                _grpacctpositions[accKey].Add(pos_key, position);
                            }

                            storedPos = _grpacctpositions[accKey][pos_key];
                        }
                        else
                        {
                            if (!_positions.ContainsKey(accKey))
                            {
                                _positions[accKey] = new Dictionary<string, Position>();
                            }
                            if (_positions[accKey].ContainsKey(pos_key))
                            {
                                _positions[accKey][pos_key].update(position);
                            }
                            else
                            {
                                // A first-seen key stores the incoming instance itself. Later
                                // updates for the same key mutate it through update().
                                _positions[accKey][pos_key] = position;
                            }

                            storedPos = _positions[accKey][pos_key];
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are traced, and the caller receives null.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                storedPos = null;
            }
            finally
            {
                _PositionLock.ReleaseWriterLock();
            }

            // Checked after the lock is released. A non-36 result without an account or symbol, or
            // whose symbol starts with "TC.O" and has an empty StrikeString, returns null, but the
            // entry stays in its dictionary.
            if (storedPos != null && position.iUpdateType != 36)
            {
                if (Utility.IsNullOrEmpty(storedPos.AccountID) || Utility.IsNullOrEmpty(storedPos.Symbol) || (storedPos.Symbol.StartsWith("TC.O") && string.IsNullOrEmpty(storedPos.StrikeString)))
                {
                    return null;
                }
            }

            return storedPos;
        }
    }
}
