/*
 * Pushes per-order and per-strategy working (leaves) quantities to the OnWorgingOrderQty event,
 * and cancels, chases or resends the orders of one strategy order. FireLeavesQty sums the raw
 * leaves held in _dctLeavesQty by strategy and order. It compares those sums with the values last
 * fired, kept in _dctFireLeavesQty, and raises the event only for changes, or for everything when
 * a replay is flagged. The cancel, chase and resend methods all look up dict_strategy_report with
 * the key "strategyGuid_orderGuid" and then "symbol,broker-account", and act on the StrategyReport
 * entries found there. QueryStrategyReport does not read that store; it feeds a request into
 * _reportStore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CommonServiceLocator;

using Newtonsoft.Json;

using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;

using TCoreOrderService;

using TCTradeWrapperAPILib;

using Contract = System.Diagnostics.Contracts.Contract;
using Type = System.Type;


using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    /// <summary>
    /// 下單記錄
    /// </summary>
    public partial class TCoreOrderService : IAccountService
    {
        /// <summary>
        /// Runs one aggregation-and-fire pass and then sleeps, so repeated calls are spaced by
        /// CancelTimerWaitTime. Example: _dctLeavesQty["A1:S-ACC-BUY"] = {r1:3, r2:0} builds
        /// _TmpDict["S-ACC-BUY"]["A1"] = 3 and drops r2. If A1 was not fired before, it raises
        /// ("A1","S","ACC",0,3) and then the total ("","S","ACC",0,3). Any exception ends the pass
        /// at that point, is logged, and skips the sleep.
        /// </summary>
        public static void FireLeavesQty(TCoreOrderService p)
        {
            try
            {
                // The replay flag is read once here and cleared at the end only if it was true, so
                // a flag set by another thread during this pass still holds for the next pass.
                bool bReplayWorkingInfo = p._bReplyWorgingOrderQty;
                var removeDict = new List<string>();
                var removekeys = new List<String>();
                // Maps strategy key to orderId to the summed leaves across all sub-entries of that
                // order; it is rebuilt on every pass.
                var _TmpDict = new Dictionary<string, Dictionary<string, int>>();
                //Step1
                foreach (var key in p._dctLeavesQty.Keys.ToList())
                {
                    // The keys were copied with ToList, so a key removed by another thread since
                    // then is skipped here.
                    if (p._dctLeavesQty.TryGetValue(key, out var subDict))
                    {
                        var keyList = key.Split(':');
                        // Keys must look like "orderId:strategyKey". Others are not summed, but
                        // they are still dropped below once their sub-dictionary is empty.
                        if (keyList.Count() == 2)
                        {
                            var orderId = keyList[0];
                            var strategyGuid = keyList[1];
                            foreach (var subKey in subDict.Keys)
                            {
                                // A zero sub-entry is still added to the sum below before it is
                                // removed, so an order whose entries are all zero yields a total
                                // of 0.
                                if (subDict[subKey] == 0)
                                {
                                    removekeys.Add(subKey);
                                }
                                // Adds this sub-entry's leaves to the running total for
                                // (strategyKey, orderId), creating the inner dictionary on first
                                // sight of the strategy key.
                                if (_TmpDict.ContainsKey(strategyGuid))
                                {
                                    var _TmpSubDict = _TmpDict[strategyGuid];

                                    if (_TmpSubDict.ContainsKey(orderId))
                                    {
                                        var Qty = _TmpSubDict[orderId];
                                        Qty += subDict[subKey];
                                        _TmpSubDict[orderId] = Qty;
                                    }
                                    else
                                    {
                                        _TmpSubDict.Add(orderId, subDict[subKey]);
                                    }
                                }
                                else
                                {
                                    var NewDict = new Dictionary<string, int>();
                                    _TmpDict.Add(strategyGuid, NewDict);
                                    NewDict.Add(orderId, subDict[subKey]);
                                }
                            }
                            //移除
                            for (int i = removekeys.Count - 1; i >= 0; i--)
                            {
                                string removeDictKey = removekeys[i];
                                // Zero-leave entries are removed only after the loop over
                                // subDict.Keys has finished.
                                subDict.TryRemove(removeDictKey, out int abc2);
                            }
                            removekeys.Clear();

                        }

                        // An outer entry with no sub-entries left is removed from _dctLeavesQty
                        // below.
                        if (subDict.Count == 0)
                        {
                            removeDict.Add(key);
                        }

                    }
                }

                for (int i = removeDict.Count - 1; i >= 0; i--)
                {
                    string key = removeDict[i];
                    p._dctLeavesQty.TryRemove(key, out ConcurrentDictionary<string, int> dict);
                }

                removeDict.Clear();


                //Step2
                foreach (var strategyGuid in _TmpDict.Keys) //新的strategy short
                {
                    // Side code defaults to 0 (buy) when the key has no third part or the third
                    // part is neither BUY nor SELL.
                    int strategyGuidBSType = 0;
                    // The strategy key is split on '-' into guid, account and an optional
                    // BUY/SELL. A key with no '-' makes the index [1] below throw, which ends the
                    // whole pass in the catch.
                    var strategyGuidList = strategyGuid.Split('-');
                    var _strategyGuid = strategyGuidList[0];
                    var account = strategyGuidList[1];
                    if (strategyGuidList.Count() == 3)
                    {
                        if (strategyGuidList[2] == BSType.BUY.ToString())
                        {
                            strategyGuidBSType = 0;
                        }
                        else if (strategyGuidList[2] == BSType.SELL.ToString())
                        {
                            strategyGuidBSType = 1;
                        }
                    }
                    if (_TmpDict.TryGetValue(strategyGuid, out Dictionary<string, int> TmpDict))
                    {
                        bool bFireLeavesQty = false;

                        // Orders already fired for this strategy are compared with the new sums;
                        // orders never fired are stored and fired unconditionally.
                        if (p._dctFireLeavesQty.ContainsKey(strategyGuid))
                        {
                            foreach (var orderId in TmpDict.Keys)
                            {
                                if (p._dctFireLeavesQty[strategyGuid].ContainsKey(orderId))
                                {
                                    // Fires when the sum changed or a replay is requested. A sum
                                    // of 0 or less is still fired, but the order is then dropped
                                    // from the fired map instead of being stored.
                                    if (bReplayWorkingInfo || p._dctFireLeavesQty[strategyGuid][orderId] != TmpDict[orderId])
                                    {
                                        bFireLeavesQty = true;
                                        var leave = TmpDict[orderId];
                                        if (leave > 0)
                                        {
                                            p._dctFireLeavesQty[strategyGuid][orderId] = leave;
                                        }
                                        else
                                        {
                                            removeDict.Add(orderId);
                                        }
                                        p.OnWorgingOrderQty?.Invoke(orderId, _strategyGuid, account, strategyGuidBSType, leave);
                                    }
                                }
                                else
                                {
                                    // A first-seen order is stored even when its leaves are 0;
                                    // only the changed-order branch above removes zero entries.
                                    bFireLeavesQty = true;
                                    var leave = TmpDict[orderId];
                                    p._dctFireLeavesQty[strategyGuid][orderId] = leave;
                                    p.OnWorgingOrderQty?.Invoke(orderId, _strategyGuid, account, strategyGuidBSType, leave);
                                }
                            }
                        }
                        else
                        {
                            // A strategy never fired before gets a new fired map, and every one of
                            // its orders is fired.
                            bFireLeavesQty = true;
                            ConcurrentDictionary<string, int> newDict = new ConcurrentDictionary<string, int>();
                            p._dctFireLeavesQty[strategyGuid] = newDict;

                            foreach (var orderId in TmpDict.Keys)
                            {
                                int leave = TmpDict[orderId];
                                newDict[orderId] = leave;
                                //fire
                                p.OnWorgingOrderQty?.Invoke(orderId, _strategyGuid, account, strategyGuidBSType, leave);
                            }
                        }

                        // A replay forces the strategy total to be sent even if no single order
                        // changed.
                        if (bReplayWorkingInfo)
                        {
                            bFireLeavesQty = true;
                        }

                        if (bFireLeavesQty)
                        {
                            // The total is the sum of this pass's per-order leaves for the
                            // strategy and is fired with an empty orderId, e.g. orders of 3 and 2
                            // give 5.
                            int allLeaveQty = 0;

                            foreach (var orderId in TmpDict.Keys)
                            {
                                allLeaveQty += TmpDict[orderId];
                            }
                            p.OnWorgingOrderQty?.Invoke("", _strategyGuid, account, strategyGuidBSType, allLeaveQty);
                        }

                        //移除
                        for (int i = removeDict.Count - 1; i >= 0; i--)
                        {
                            // Here removeDict holds orderIds marked in this strategy's loop, not
                            // the outer keys from Step 1; it is cleared after each strategy.
                            string key = removeDict[i];
                            p._dctFireLeavesQty[strategyGuid].TryRemove(key, out int oldVal);
                        }

                        removeDict.Clear();
                    }
                }

                //Step3
                _TmpDict.Clear();

                if (bReplayWorkingInfo)
                {
                    p._bReplyWorgingOrderQty = false;
                }



                // The pause happens only on the success path.
                Thread.Sleep(CancelTimerWaitTime);
            }
            catch (Exception ex)
            {
                _logManager.Error($"TCoreOrderService FireLeavesQty exception {ex.ToString()}");
            }
        }
        #region "ITradeInfo"

        #region "CTCTradeAPIExClass data meber"

        /// <summary>
        /// Passes the call straight to _tradeApi.GetTradeDate and returns its result unchanged.
        /// </summary>
        public int GetTradeDate(string symbol, int date, int time, int n)
        {
            return _tradeApi.GetTradeDate(symbol, date, time, n);
        }
        #endregion

        #endregion

        /// <summary>
        /// Sends a cancel for each report of the strategy order whose ExecType is one of the
        /// pending, new or replace states listed below. Reports in any other state are left alone.
        /// A missing key only logs at debug level.
        /// </summary>
        public void CancelStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, string brokerID, string accountID)
        {
            string strKey = $"{strStrategyGuid}_{strOrderGuid}";

            // Must match the "broker-account" part used when the report store was filled, or the
            // lookup below finds nothing.
            string accountKey = $"{brokerID}-{accountID}";

            _logManager.Info($"[CancelStrategyOrder] strategyGuid={strStrategyGuid}, orderGuid={strOrderGuid}, symbol={strSymbol}");

            if (dict_strategy_report.ContainsKey(strKey))
            {
                if (dict_strategy_report[strKey].ContainsKey(strSymbol + "," + accountKey))
                {
                    var dict = dict_strategy_report[strKey][strSymbol + "," + accountKey];
                    foreach (var eachReport in dict.AllReports.Values)
                    {
                        _logManager.Info($"[CancelStrategyOrder] reportID={eachReport.ReportID}, ExecType={eachReport.ExecType}");
                        if (eachReport.ExecType == (int)PcapAPIWrapperLib.ExecType.EntrustmentMshShortOut ||
                            eachReport.ExecType == (int)PcapAPIWrapperLib.ExecType.EntrustmentMshShortIn ||
                            eachReport.ExecType == (int)PcapAPIWrapperLib.ExecType.PendingNew ||
                            eachReport.ExecType == (int)PcapAPIWrapperLib.ExecType.New ||
                            eachReport.ExecType == (int)PcapAPIWrapperLib.ExecType.PendingReplaceDone ||
                            eachReport.ExecType == (int)PcapAPIWrapperLib.ExecType.PendingReplace)
                        {
                            // The cancel result is only logged; a non-success code does not stop
                            // the loop over the remaining reports.
                            int nRet = _tradeApi.CancelOrder(eachReport.ReportID, "");
                            _logManager.Info($"[CancelStrategyOrder] reportID={eachReport.ReportID}, return={nRet}");
                        }
                    }
                }
                else
                {
                    _logManager.Debug(this, "[CancelStrategyOrder] dict_strategy_report strKey=" + strKey + " NO contains strSymbol=" + strSymbol);
                    return;
                }
            }
            else
            {
                _logManager.Debug(this, "[CancelStrategyOrder] dict_strategy_report NO contains strKey=" + strKey);
            }
        }

        /// <summary>
        /// Replaces each report that still has leaves at a price moved by iTick ticks. The default
        /// price is negative, which makes each report use its own stored price.
        /// </summary>
        public void ChaseStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, 
        string brokerID, string accountID, int iTick, decimal price = -9223372036854775808m, int timeInForce = -1)
        {
            string strKey = $"{strStrategyGuid}_{strOrderGuid}";

            string accountKey = $"{brokerID}-{accountID}";

            _logManager.Info($"[ChaseStrategyOrder] strategyGuid={strStrategyGuid}, orderGuid={strOrderGuid}, symbol={strSymbol}, tick={iTick}");

            if (dict_strategy_report.ContainsKey(strKey) && dict_strategy_report[strKey].ContainsKey(strSymbol + "," + accountKey))
            {
                var dict = dict_strategy_report[strKey][strSymbol + "," + accountKey];
                // Iterates over a copy of the report values, so reports added during the loop are
                // not visited.
                foreach (var eachReport in dict.AllReports.Values.ToList())
                {
                    if (eachReport.LeavesQty > 0)
                    {
                        int nOrderQty = 0;
                        decimal dChasePrice = price;
                        // Any price of zero or less falls back to the report's stored price, which
                        // is divided by 10^10; for example, 1234500000000 becomes 123.45.
                        if (dChasePrice <= 0)
                        {
                            dChasePrice = eachReport.Price / 10000000000m;
                        }
                        //do replace to chase tick
                        if (eachReport.Side == 1)
                        {
                            // For side 1 the price is moved by +iTick; for any other side it is
                            // moved by -iTick. GetPriceByTick receives the symbol so it can apply
                            // that symbol's tick size.
                            dChasePrice = TCoreAPI.Util.GetPriceByTick(strSymbol, dChasePrice, iTick);
                        }
                        else
                        {
                            dChasePrice = TCoreAPI.Util.GetPriceByTick(strSymbol, dChasePrice, (-1) * iTick);
                        }

                        // nOrderQty is always 0 here, and the report's SendQty is passed alongside
                        // it.
                        ReplaceOrder(nOrderQty, eachReport.ReportID, eachReport.SendQty, eachReport.Symbol, dChasePrice, 0, timeInForce, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a new order for the part of the strategy order that is neither filled nor still
        /// working. When no order is passed in, it rebuilds order settings from the stored report
        /// data.
        /// </summary>
        public void ResendStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, string brokerID, string accountID, OrderData objOrder = null)
        {
            string strKey = $"{strStrategyGuid}_{strOrderGuid}";

            string accountKey = $"{brokerID}-{accountID}";

            _logManager.Info($"[ResendStrategyOrder] strategyGuid={strStrategyGuid}, orderGuid={strOrderGuid}, symbol={strSymbol}");

            if (dict_strategy_report.ContainsKey(strKey))
            {
                if (dict_strategy_report[strKey].ContainsKey(strSymbol + "," + accountKey))
                {
                    var dict = dict_strategy_report[strKey][strSymbol + "," + accountKey];
                    List<StrategyReport> orderReportList = dict.AllReports.Values.ToList();
                    int iSendQty = 0;
                    int cum_qty = 0;//成交數量
                    int leaves_qty = 0;//剩餘數量

                    if (objOrder == null)
                    {
                        objOrder = new OrderData();
                        objOrder.OpenClose = dict.OpenClose;
                        // Maps the stored numeric time-in-force codes 1 to 8 to the enum. Any
                        // other code leaves TimeInForce at OrderData's default.
                        switch (dict.TimeInForce.ToString())
                        {
                            case "1":
                                objOrder.TimeInForce = TimeInForce.FAS;
                                break;
                            case "2":
                                objOrder.TimeInForce = TimeInForce.FOK;
                                break;
                            case "3":
                                objOrder.TimeInForce = TimeInForce.IOC;
                                break;
                            case "4":
                                objOrder.TimeInForce = TimeInForce.ROD;
                                break;
                            case "5":
                                objOrder.TimeInForce = TimeInForce.EOD;
                                break;
                            case "6":
                                objOrder.TimeInForce = TimeInForce.GAB;
                                break;
                            case "7":
                                objOrder.TimeInForce = TimeInForce.IOO;
                                break;
                            case "8":
                                objOrder.TimeInForce = TimeInForce.MOM;
                                break;
                        }
                        objOrder.OrderType = dict.OrderType;
                        objOrder.DisplayPrice = dict.PriceString;
                    }

                    iSendQty = dict.SendQty;
                    foreach (var OrderReport in orderReportList)
                    {
                        cum_qty += OrderReport.CumQty;
                        // Filled quantity counts from every report, but leaves count only from
                        // reports that are not Dole, Rejected or Canceled, because those no longer
                        // work in the market.
                        if (OrderReport.ExecType != (int)PcapAPIWrapperLib.ExecType.Dole &&
                            OrderReport.ExecType != (int)PcapAPIWrapperLib.ExecType.Rejected &&
                            OrderReport.ExecType != (int)PcapAPIWrapperLib.ExecType.Canceled)
                        {
                            leaves_qty += OrderReport.LeavesQty;
                        }
                    }
                    // Example: SendQty 10, a New report with CumQty 3 and LeavesQty 2, plus a
                    // Canceled report with LeavesQty 5, gives 10 - 3 - 2 = 5 to resend.
                    objOrder.OrderQty = iSendQty - cum_qty - leaves_qty;

                    _logManager.Info($"[ResendStrategyOrder] OrderQty={objOrder.OrderQty}, qty={iSendQty}, cum_qty={cum_qty}, leaves_qty={leaves_qty}");

                    // Zero or a negative result means everything is already filled or working, so
                    // no order is sent.
                    if (objOrder.OrderQty <= 0)
                    {
                        _logManager.Debug(this, "[ResendStrategyOrder] OrderQty less than 0 ---> do not send order!!");
                        return;
                    }

                    // These fields are always taken from the stored data, overwriting any values
                    // on a caller-supplied objOrder.
                    objOrder.BrokerId = dict.BrokerID;
                    objOrder.AccountId = dict.Account;
                    objOrder.Strategy = dict.Strategy;
                    objOrder.Symbol = dict.Symbol;
                    objOrder.BSType = dict.BSType;

                    NewOrder(objOrder);
                }
                else
                {
                    _logManager.Debug(this, "[ResendStrategyOrder] dict_strategy_report no contains key=" + strKey + ", symbol=" + strSymbol + " ---> do not send order!!");
                    return;
                }
            }
            else
            {
                _logManager.Debug(this, "[ResendStrategyOrder] dict_strategy_report no contains key=" + strKey + " ---> do not send order!!");
            }
        }
    }

    public partial class TCoreOrderService : IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Asks the report store for the reports of one strategy order, tagged with txid. The
        /// method returns after feeding the request and does not wait for or return a result.
        /// </summary>
        public void QueryStrategyReport(string strategyGuid, string orderGuid, string txid)
        {
            // Without a report store the request is dropped after a warning.
            if (this._reportStore == null)
            {
                _logManager.Warn(String.Format("[{0}] TCoreOrderService QueryStrategyReport[{1},{2}] txid[{3}] fail, _reportStore is null",
                    this._shortID, strategyGuid, orderGuid, txid));
                return;
            }
            _logManager.Info($"[{_shortID}] TCoreOrderService QueryStrategyReport[{strategyGuid},{orderGuid}] txid[{txid}]");
            ReportRequest reqReport = new ReportRequest() { Command = ReportCommand.StrategyReportRequest, TxID = txid, StrategyGuid = strategyGuid, OrderGuid = orderGuid };

            // The context key comes from the request itself through ToChannelKey, and the request
            // travels as the context's value.
            ReportCommandContext ctxReport =
                new ReportCommandContext()
                {
                    Key = reqReport.ToChannelKey(),
                    Value = reqReport,
                };
            _reportStore.Feed(ctxReport);
        }
        #region IOrderService

        #endregion

    }
}
