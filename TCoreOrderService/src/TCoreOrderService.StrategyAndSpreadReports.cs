/*
 * Handles strategy, sliced and spread order reports for the order service. HandleStrategyReport
 * works out a strategy key and looks up its name in two settings files. It then applies order
 * settings from a history file, folds each child report into one aggregate per strategy, symbol
 * and account held in dict_strategy_report, and writes that aggregate back as a comma line. It
 * also updates an AllCum flag and feeds the aggregate to _orderWorkSet. The execution and spread
 * callbacks either process a report id or, on "ReportReset", clear the cached reports under a
 * writer lock, raise a reset event and reload every report from the trade API into the work set.
 */
#region using

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using TCoreAPI;
using static TCoreOrderService.TCoreOrderService;
using Util = TCoreAPI.Util;


#endregion using

using TCoreOrderService.Context;
namespace TCoreOrderService
{
    /// <summary>
    /// TCoreOrderService 的摘要描述
    /// </summary>
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Changes the incoming report in place and may keep it as a child of an aggregate. A null
        /// report is ignored, and Strategy must not be null because string methods are called on it
        /// directly.
        /// </summary>
        public void HandleStrategyReport(StrategyReport strategyReport)
        {
            if (strategyReport != null)
            {
                // Set on every non-null report, even one that is dropped below for lacking an id
                // or name.
                strategyReport.GroupOrderType = GroupOrderType.ASTBatch;
                string strategy = strategyReport.Strategy;

                // Strips a prefix only when the first colon comes before the first underscore, so
                // "X:12_ABC_3" becomes "12_ABC_3". Without any underscore, IndexOf('_') is -1 and
                // the prefix is kept.
                if (strategy.Contains(":") && strategy.IndexOf(':') < strategy.IndexOf('_'))
                {
                    strategy = strategy.Substring(strategy.IndexOf(':') + 1);
                }

                // Only the first two underscore parts form the key: "12_ABC_3" gives "12_ABC" and
                // StrategyId "12". A string with two or fewer parts is kept whole as the key.
                string[] data = strategy.Split(new char[] { '_' });
                if (data.Length > 2)
                {
                    strategy = data[0] + "_" + data[1];
                }

                string StrategyId = "";
                string StrategyName = "";
                // StrategyId comes out empty when the string begins with an underscore, and such a
                // report is then dropped below.
                if (data.Length != 0)
                {
                    StrategyId = data[0];
                }
                // The name is read from section StrategyId, key Name, first in the strategy file
                // and then in the spread file when the first lookup yields nothing.
                if (System.IO.File.Exists(OrderStrategyFile) && !String.IsNullOrEmpty(StrategyId))
                {
                    StrategyName = Util.ReadString(StrategyId, @"Name", "", OrderStrategyFile, "utf-8");
                }
                if (string.IsNullOrEmpty(StrategyName) && System.IO.File.Exists(OrderSpreadFile) && !String.IsNullOrEmpty(StrategyId))
                {
                    StrategyName = Util.ReadString(StrategyId, @"Name", "", OrderSpreadFile, "utf-8");
                }

                // A report with no id or no name gets nothing stored, written or fed.
                if (string.IsNullOrEmpty(StrategyId) == false && string.IsNullOrEmpty(StrategyName) == false)
                {
                    // The outer key is the strategy key. The inner key is "symbol,broker-account",
                    // built the same way at each use below.
                    if (!dict_strategy_report.ContainsKey(strategy))
                    {
                        dict_strategy_report[strategy] = new Dictionary<string, StrategyReport>();
                    }

                    // HOT and HOT2 symbols are turned into their resolved month, so both forms of
                    // one contract share one aggregate and one history key.
                    string cmbSymbol = ConvertFromHOT(strategyReport.Symbol);
                    // The order settings live under key OrderSetting_{symbol},{broker}-{account}
                    // in the strategy's section. This key is separate from the
                    // "{symbol},{broker}-{account}" status key written further down.
                    string strMemo = Util.ReadString(strategy, $"OrderSetting_{cmbSymbol},{strategyReport.BrokerID}-{strategyReport.Account}", "", OrderStrategyHistoryFile, "utf-8");

                    // NIL and -1 mean "not given", so only fields present in the settings
                    // overwrite the report.
                    OrderType orderType = OrderType.NIL;
                    OpenCloseType openClose = OpenCloseType.NIL;
                    int TimeInForce = -1;
                    int dbTotalQty = -1;
                    int iSide = -1;
                    if (String.IsNullOrEmpty(strMemo) == false)
                    {
                        // Only a value starting with '{' is parsed as JSON. If it is not valid
                        // JSON, DeserializeObject throws here, and this method has no catch.
                        if (strMemo.TrimStart().StartsWith("{") && JsonConvert.DeserializeObject(strMemo) is JObject objMemo)
                        {
                            // An OrderType string not listed here leaves orderType as NIL, and the
                            // report keeps its own value.
                            if (objMemo["OrderType"] != null)
                            {
                                switch (objMemo["OrderType"].ToString())
                                {
                                    case "MARKET":
                                        orderType = OrderType.MARKET;
                                        break;
                                    case "LIMIT":
                                        orderType = OrderType.LIMIT;
                                        break;
                                    case "HIT":
                                        orderType = OrderType.HIT;
                                        break;
                                    case "JOIN":
                                        orderType = OrderType.JOIN;
                                        break;
                                }
                            }

                            if (objMemo["OpenClose"] != null)
                            {
                                switch (objMemo["OpenClose"].ToString())
                                {
                                    case "Auto":
                                        openClose = OpenCloseType.Auto;
                                        break;
                                    case "Open":
                                        openClose = OpenCloseType.Open;
                                        break;
                                    case "Close":
                                        openClose = OpenCloseType.Close;
                                        break;
                                    case "CoveredFlag_Close":
                                        openClose = OpenCloseType.CoveredFlag_Close;
                                        break;
                                    case "CoveredFlag_Open":
                                        openClose = OpenCloseType.CoveredFlag_Open;
                                        break;
                                }
                            }

                            // The names map to codes 1, 2 and 3, matching the numeric codes read
                            // from the comma form below. Any other string leaves -1.
                            if (objMemo["TimeInForce"] != null)
                            {
                                switch (objMemo["TimeInForce"].ToString())
                                {
                                    case "ROD":
                                        TimeInForce = 1;
                                        break;
                                    case "IOC":
                                        TimeInForce = 2;
                                        break;
                                    case "FOK":
                                        TimeInForce = 3;
                                        break;
                                }
                            }

                            if (objMemo["OrderQty"] != null)
                            {
                                // TryParse sets the out value to 0 on failure. Resetting it to -1
                                // keeps a bad value from being applied as a quantity of 0.
                                if (!Int32.TryParse(objMemo["OrderQty"].ToString(), out dbTotalQty))
                                {
                                    dbTotalQty = -1;
                                }
                            }

                            if (objMemo["Side"] != null)
                            {
                                // Only the number 1 becomes Buy further down; any other parsed
                                // number becomes Sell.
                                if (!Int32.TryParse(objMemo["Side"].ToString(), out iSide))
                                {
                                    iSide = -1;
                                }
                            }
                        }
                        else
                        {
                            // In the comma form, field 0 is the order type, field 2 the
                            // time-in-force code, field 3 the quantity and field 4 the side. Field
                            // 1 and open/close are not read here. For example, "LIMIT,x,2,5,1"
                            // gives LIMIT, TimeInForce 2, SendQty 5 and Buy.
                            var strMemoRaw = strMemo.Split(',');
                            if (strMemoRaw.Length > 0)
                            {
                                switch (strMemoRaw[0])
                                {
                                    case "MARKET":
                                        orderType = OrderType.MARKET;
                                        break;
                                    case "LIMIT":
                                        orderType = OrderType.LIMIT;
                                        break;
                                    case "HIT":
                                        orderType = OrderType.HIT;
                                        break;
                                    case "JOIN":
                                        orderType = OrderType.JOIN;
                                        break;
                                }
                            }
                            if (strMemoRaw.Length > 2)
                            {
                                // Reset to -1 for the same reason as in the JSON branch, since a
                                // failed TryParse leaves 0.
                                if (!Int32.TryParse(strMemoRaw[2], out TimeInForce))
                                {
                                    TimeInForce = -1;
                                }
                            }
                            if (strMemoRaw.Length > 3)
                            {
                                if (!Int32.TryParse(strMemoRaw[3], out dbTotalQty))
                                {
                                    dbTotalQty = -1;
                                }
                            }
                            if (strMemoRaw.Length > 4)
                            {
                                if (!Int32.TryParse(strMemoRaw[4], out iSide))
                                {
                                    iSide = -1;
                                }
                            }
                        }
                    }
                    // The settings overwrite fields on this report, not on an existing aggregate.
                    // The aggregate only picks them up when it is cloned from this report below.
                    if (orderType != OrderType.NIL)
                    {
                        strategyReport.OrderType = orderType;
                    }
                    if (TimeInForce != -1)
                    {
                        strategyReport.TimeInForce = TimeInForce;
                    }
                    if (dbTotalQty != -1)
                    {
                        strategyReport.SendQty = dbTotalQty;
                    }
                    if (iSide != -1)
                    {
                        // Any value other than 1, for example 0 or 2, gives Sell.
                        strategyReport.BSType = iSide == 1 ? BSType.Buy : BSType.Sell;
                    }
                    if (openClose != OpenCloseType.NIL)
                    {
                        strategyReport.OpenClose = openClose;
                    }

                    string strId = $"{strategyReport.BrokerID}-{strategyReport.Account}";
                    // A copy of the first report seen for a key becomes the aggregate. Later
                    // reports only update its fields, so the aggregate's SendQty, OrderType and
                    // the like come from that first report. The copy keeps a first report that is
                    // already a fill apart from the aggregate, so the fields set below never
                    // overwrite it as a child.
                    if (dict_strategy_report[strategy].ContainsKey(cmbSymbol + "," + strId) == false)
                    {
                        var aggregate = strategyReport.GetClone();
                        aggregate.AllReports = new Dictionary<string, StrategyReport>();
                        dict_strategy_report[strategy][cmbSymbol + "," + strId] = aggregate;
                    }

                    // A SubNew report can still create the aggregate when it comes first, but it
                    // is not added as a child. No history line is written and nothing is fed for
                    // it.
                    if (strategyReport.ExecType == (int)TCTradeWrapperAPILib.eTCReportExecType.SubNew)
                    {
                        return;
                    }
                    // Children are keyed by ReportID. A later report with the same id replaces the
                    // earlier one instead of being counted twice in the average price.
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].AllReports[strategyReport.ReportID] = strategyReport;

                    // Only new and rejected reports move the aggregate's transact time and
                    // ReportID forward. Fills and other types keep the times already stored.
                    if (strategyReport.ExecType == (int)TCTradeWrapperAPILib.eTCReportExecType.Rejected || strategyReport.ExecType == (int)TCTradeWrapperAPILib.eTCReportExecType.NormalNew)
                    {
                        dict_strategy_report[strategy][cmbSymbol + "," + strId].TransactDate = strategyReport.TransactDate;
                        dict_strategy_report[strategy][cmbSymbol + "," + strId].TransactDateTime = strategyReport.TransactDateTime;
                        dict_strategy_report[strategy][cmbSymbol + "," + strId].TransactTime = strategyReport.TransactTime;
                        dict_strategy_report[strategy][cmbSymbol + "," + strId].ReportID = strategyReport.ReportID;
                    }
                    else if (strategyReport.ExecType == (int)TCTradeWrapperAPILib.eTCReportExecType.Canceled)
                    {
                        strategyReport.ExecType = (int)TCTradeWrapperAPILib.eTCReportExecType.Canceled;
                    }

                    // MakeStrategyExecType reads the aggregate's current ExecType. For a fresh
                    // aggregate this is the cloned report's type; after that it is the code
                    // derived on the previous call.
                    int execType = MakeStrategyExecType(dict_strategy_report[strategy][cmbSymbol + "," + strId]);
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].ExecType = execType;
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].OrderState = strategyReport.OrderState;

                    // The average is recomputed from every stored child on each report, so a
                    // replaced child's old fill no longer counts.
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].AvgPrice = CalculateStrategyAvgPrice(dict_strategy_report[strategy][cmbSymbol + "," + strId].AllReports);
                    // Thousands separators are removed so the value does not add extra fields to
                    // the comma-separated history line.
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].AvgPriceString = TCoreConvertToDisplay(cmbSymbol, dict_strategy_report[strategy][cmbSymbol + "," + strId].AvgPrice, -2).Replace(",", "");

                    // Price shows the latest child's price, while AvgPrice covers all children.
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].Price = strategyReport.Price;
                    dict_strategy_report[strategy][cmbSymbol + "," + strId].PriceString = strategyReport.PriceString;

                    // The field order here matters. Field 3 is the ExecType, which the AllCum
                    // check below reads back from each leg's line.
                    string strOrderReport = dict_strategy_report[strategy][cmbSymbol + "," + strId].SendQty
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].StrategyCumQty
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].StrategyLeavesQty
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].ExecType
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].OrderType.ToString()
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].PriceString
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].AvgPriceString
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].PositionEffect
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].TimeInForce
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].TransactDateTime.ToString("yyyy'/'MM'/'dd HH:mm:ss")
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].BrokerID
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].Account
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].Side
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].OrderQty
                        + "," + dict_strategy_report[strategy][cmbSymbol + "," + strId].ReportID;

                    // Stored under "{symbol},{broker}-{account}", which is exactly the
                    // OrderSetting_ key without its prefix. The scan below uses this to find each
                    // configured leg's status line.
                    Util.WriteString(strategy, cmbSymbol + "," + strId, strOrderReport, OrderStrategyHistoryFile, "utf-8");

                    // Every OrderSetting_ key in the strategy's section names one leg, and the
                    // prefix is stripped to reach that leg's status line.
                    List<string> strCumList = new List<string>();
                    var Keys = Util.ReadKeys(strategy, OrderStrategyHistoryFile);
                    foreach (var strKey in Keys)
                    {
                        if (strKey.StartsWith("OrderSetting_"))
                        {
                            string _strKey = strKey.Replace("OrderSetting_", "");
                            strCumList.Add(_strKey);
                        }
                    }
                    // AllCum is 1 only when each leg has a status line with at least four fields
                    // and field 3 equal to "102". With two configured legs where only one has
                    // reported, the missing line gives 0. A section without OrderSetting_ keys
                    // also gives 0.
                    if (strCumList.Count > 0)
                    {
                        bool bAllCumFlag = true;
                        foreach (var strSection in strCumList)
                        {
                            string strValue = Util.ReadString(strategy, strSection, "", OrderStrategyHistoryFile, "utf-8");
                            if (string.IsNullOrEmpty(strValue))
                            {
                                bAllCumFlag = false;
                                break;
                            }

                            var arrValue = strValue.Split(',');
                            if (arrValue.Length <= 3)
                            {
                                bAllCumFlag = false;
                                break;
                            }
                            if (arrValue[3] != "102")  // eTCReportExecType.Cum
                            {
                                bAllCumFlag = false;
                                break;
                            }
                        }
                        if (bAllCumFlag)
                        {
                            Util.WriteString(strategy, "AllCum", "1", OrderStrategyHistoryFile, "utf-8");
                        }
                        else
                        {
                            Util.WriteString(strategy, "AllCum", "0", OrderStrategyHistoryFile, "utf-8");
                        }
                    }
                    else
                    {
                        Util.WriteString(strategy, "AllCum", "0", OrderStrategyHistoryFile, "utf-8");
                    }

                    // The aggregate object itself is fed, and later reports for the same key keep
                    // changing that same object.
                    var workSetDataContext = new StrategyReportWorkSetDataContext()
                    {
                        Key = dict_strategy_report[strategy][cmbSymbol + "," + strId].ToChannelKey(),
                        Value = dict_strategy_report[strategy][cmbSymbol + "," + strId],
                    };
                    _orderWorkSet.Feed(workSetDataContext);
                }
            }

        }

        /// <summary>
        /// Computes a quantity-weighted average over all children with integer division, which
        /// truncates. For example, (100×2 + 103×1) / 3 = 101, and (100×1 + 101×1) / 2 = 100. An
        /// empty map, or children with no filled quantity, return 0 instead of dividing by zero.
        /// </summary>
        private long CalculateStrategyAvgPrice(Dictionary<string, StrategyReport> mapReport)
        {
            List<KeyValuePair<string, StrategyReport>> list = mapReport.ToList();
            long AvgTotal = 0;
            long CumTotal = 0;

            for (int i = 0; i < list.Count; i++)
            {
                StrategyReport objReport = list[i].Value;

                AvgTotal += objReport.AvgPrice * objReport.CumQty;
                CumTotal += objReport.CumQty;
            }

            if (CumTotal == 0)
            {
                return 0;
            }
            return AvgTotal / CumTotal;
        }

        /// <summary>
        /// Checks run in this order. NormalNew and NormalCanceled map to Submitted before any
        /// quantity check. Next, SendQty 10 with StrategyCumQty 10 gives Cum. With cum 4 and leaves
        /// 0 the result is Cancel, and with cum 4 and leaves 6 it is Receiving.
        /// </summary>
        private int MakeStrategyExecType(StrategyReport objStrategyReport)
        {
            if (objStrategyReport.ExecType == (int)TCTradeWrapperAPILib.eTCReportExecType.NormalNew)
            {
                return (int)TCTradeWrapperAPILib.eTCReportExecType.Submitted; ;
            }
            if (objStrategyReport.ExecType == (int)TCTradeWrapperAPILib.eTCReportExecType.NormalCanceled)
            {
                return (int)TCTradeWrapperAPILib.eTCReportExecType.Submitted;
            }
            if (objStrategyReport.SendQty <= objStrategyReport.StrategyCumQty)
            {
                return (int)TCTradeWrapperAPILib.eTCReportExecType.Cum;
            }
            if (objStrategyReport.StrategyLeavesQty == 0)
            {
                return (int)TCTradeWrapperAPILib.eTCReportExecType.Cancel;
            }
            return (int)TCTradeWrapperAPILib.eTCReportExecType.Receiving;
        }

        /// <summary>
        /// Subscribe OnExecutionTCReport
        /// </summary>
        /// <param name="reportId">action report的commandId</param>
        public void TradeAPI_OnExecutionTCReport(string reportId)
        {

            _logManager.Info($"[{_shortID}] TCoreOrderService TradeAPI_OnExecutionTCReport[{reportId}] Start");

            // With no work set, the id is dropped and only a warning is logged. With no trade API,
            // only the start and end lines are logged.
            if (_orderWorkSet == null)
            {
                _logManager.Warn($"[{_shortID}] TCoreOrderService TradeAPI_OnExecutionTCReport[{reportId}] fail, _orderWorkSet is null");
            }
            else if (_tradeApi != null)
            {
                // reset report
                if (reportId == "ReportReset")
                {
                    // The reset runs synchronously on the calling thread, while other ids are
                    // handed to the worker.
                    DoSlicedReportReset();
                }
                else
                {
                    // An id already waiting is not queued twice, so a burst of updates for one
                    // report is processed once. An id already taken off the queue can be queued
                    // again.
                    if (!queue_sliced_report.Contains(reportId))
                    {
                        queue_sliced_report.Enqueue(reportId);
                    }

                    // The worker is created and started on the first queued id and only resumed on
                    // later calls.
                    if (slicedgyReportWorker == null)
                    {
                        slicedgyReportWorker = new SlicedReportWorker(this);
                        slicedgyReportWorker.Start();
                    }
                    else
                    {
                        slicedgyReportWorker.Resume();
                    }
                }
            }

            _logManager.Info($"[{_shortID}] TCoreOrderService TradeAPI_OnExecutionTCReport[{reportId}] End");
        }

        private void DoSlicedReportReset()
        {
            try
            {
                // The writer lock is taken with an infinite timeout. Exceptions from Clear are
                // swallowed, so the release below is still reached.
                this._SlicedReportLock.AcquireWriterLock(-1);
                {
                    try
                    {
                        this._slicedReport_all.Clear();
                        this._slicedReport_list_all.Clear();
                    }
                    catch (Exception) { }
                }
                // Released before the event and the reload, so neither runs while this lock is
                // held.
                this._SlicedReportLock.ReleaseWriterLock();

                // Raised after the caches are emptied and before the reload, so listeners can drop
                // their copies before new reports arrive.
                if (OnSlicedReportReset != null)
                    OnSlicedReportReset();

                var reports = new TCTradeWrapperAPILib.RPTReports();
                _tradeApi.GetReportData(18, "", reports);
                _logManager.Info($"[{_shortID}] TCoreOrderService DoSlicedReportReset reports.Count={reports.Count}");

                for (int index = 0; index < reports.Count; index++)
                {
                    var reportId = reports.GetReportID(index);

                    // One item object is created once and reused across ids and calls. It is
                    // cleared before each fetch so fields from the previous report do not carry
                    // over.
                    if (m_RPTExecutionReport_sliced == null)
                        m_RPTExecutionReport_sliced = GetReportItem();
                    else
                        m_RPTExecutionReport_sliced.GetItemData("ClearAllData");  //  清空ITEM DATA

                    var reportItem = m_RPTExecutionReport_sliced;

                    // Only a return of 1 counts as success. Other ids are skipped without a log
                    // line.
                    if (_tradeApi.GetReportData(17, reportId, reportItem) == 1)
                    {
                        _logManager.Info($"[{_shortID}] TCoreOrderService DoSlicedReportReset _tradeApi.GetReportData sliced OrderType={reportItem.OrderType} ReportID={reportItem.ReportID} Account={reportItem.Account} BrokerID={reportItem.BrokerID} Symbol={reportItem.Symbol} Exchange={reportItem.Exchange} PositionEffect={reportItem.PositionEffect} OriginalQty={reportItem.OriginalQty} OrderQty={reportItem.OrderQty} CumQty={reportItem.CumQty} LeavesQty={reportItem.LeavesQty} Price={reportItem.Price} AvgPrice={reportItem.AvgPrice} ExecType={reportItem.ExecType} UserKey1={reportItem.UserKey1}");

                        // A null result from FetchSlicedReport means nothing is fed for that id.
                        var slicedReport = FetchSlicedReport(reportItem);
                        if (slicedReport != null)
                        {
                            var workSetDataContext = new SlicedReportWorkSetDataContext()
                            {
                                Key = slicedReport.ToChannelKey(),
                                Value = slicedReport,
                            };
                            _orderWorkSet.Feed(workSetDataContext);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during the reload ends the loop and is only logged. Reports after
                // that point stay out of the cache until the next reset.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Splits the symbol on dots. Only when the fifth part is exactly HOT or HOT2 is it
        /// replaced by the HotMonth or HotMonth2 instrument lookup; for example, "A.B.C.D.HOT" uses
        /// HotMonth. Any other symbol is returned unchanged, and a null symbol throws on Split.
        /// </summary>
        private string ConvertFromHOT(string strSymbol)
        {
            string strSymbol_q = strSymbol;

            var splits = strSymbol.Split('.');

            if (splits.Length > 4)
            {
                if (splits[4] == "HOT")
                {
                    strSymbol_q = Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
                }
                else if (splits[4] == "HOT2")
                {
                    strSymbol_q = Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
                }
            }

            return strSymbol_q;
        }

        #region SpreadReport

        /// <summary>
        /// 初始化值差單
        /// </summary>
        private void DoSpreadReportReset()
        {
            // Follows the same steps as the sliced reset: clear both spread caches under the
            // writer lock, raise the event, then reload each listed id. Here a new RptSpreadOrder
            // is created for each id instead of reusing one item.
            try
            {
                this._SpreadReportLock.AcquireWriterLock(-1);
                {
                    try
                    {
                        this._spreadReport_all.Clear();
                        this._spreadReport_list_all.Clear();
                    }
                    catch (Exception) { }
                }

                this._SpreadReportLock.ReleaseWriterLock();

                if (OnSpreadReportReset != null)
                    OnSpreadReportReset();

                var reports = new TCTradeWrapperAPILib.RPTReports();
                _tradeApi.GetReportData(16, "", reports);
                _logManager.Info($"[{_shortID}] TCoreOrderService DoSpreadReportReset reports.Count={reports.Count}");
                // Each id from the list is fetched and fed in list order; an id whose fetch does
                // not return 1 is skipped.
                for (int index = 0; index < reports.Count; index++)
                {
                    var reportId = reports.GetReportID(index);

                    var reportItem = new TCTradeWrapperAPILib.RptSpreadOrder();
                    if (_tradeApi.GetReportData(15, reportId, reportItem) == 1)
                    {
                        _logManager.Info($"[{_shortID}] TCoreOrderService DoSpreadReportReset _tradeApi.GetReportData spread " +
                            $"SpdReportID={reportItem.SpdReportID} " +
                            $"OrderCopies={reportItem.GetItemValue("OrderCopies")} " +
                            $"ExecCopies={reportItem.GetItemValue("ExecCopies")} " +
                            $"ExecedCopies={reportItem.GetItemValue("ExecedCopies")} " +
                            $"WaitCopies={reportItem.GetItemValue("WaitCopies")} " +
                            $"CumCopies={reportItem.GetItemValue("CumCopies")} " +
                            $"LegQty={reportItem.GetItemValue("LegQtyA")}:{reportItem.GetItemValue("LegQtyB")}:{reportItem.GetItemValue("LegQtyC")}:{reportItem.GetItemValue("LegQtyD")}:{reportItem.GetItemValue("LegQtyE")}");

                        var spreadReport = FetchSpreadReport(reportItem);
                        if (spreadReport != null)
                        {
                            var workSetDataContext = new SpreadReportWorkSetDataContext()
                            {
                                Key = spreadReport.ToChannelKey(),
                                Value = spreadReport,
                            };
                            _orderWorkSet.Feed(workSetDataContext);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 價差單的API_Event
        /// </summary>
        private void TradeApi_OnSpreadReport(string bstrSpdReportID)
        {
            _logManager.Info($"[{_shortID}] TCoreOrderService TradeApi_OnSpreadReport[{bstrSpdReportID}] Start");

            try
            {
                // Unlike the execution callback, this one uses no queue or worker. It fetches the
                // report and feeds it on the calling thread.
                if (_orderWorkSet == null)
                {
                    _logManager.Warn($"[{_shortID}] TCoreOrderService TradeApi_OnSpreadReport[{bstrSpdReportID}] fail, _orderWorkSet is null");
                    return;
                }

                // A missing trade API ends the call without a warning.
                if (_tradeApi == null)
                {
                    return;
                }
                // A reset rebuilds every spread report and skips the single-report fetch below.
                if (bstrSpdReportID == "ReportReset")
                {
                    DoSpreadReportReset();
                    return;
                }

                var reportItem = new TCTradeWrapperAPILib.RptSpreadOrder();
                // Only a return of 1 is treated as success. Any exception in this path is only
                // logged.
                if (_tradeApi.GetReportData(15, bstrSpdReportID, reportItem) == 1)
                {
                    _logManager.Info($"[{_shortID}] TCoreOrderService _tradeApi.GetReportData update spread " +
                        $"SpdReportID={reportItem.SpdReportID} " +
                        $"OrderCopies={reportItem.GetItemValue("OrderCopies")} " +
                        $"ExecCopies={reportItem.GetItemValue("ExecCopies")} " +
                        $"ExecedCopies={reportItem.GetItemValue("ExecedCopies")} " +
                        $"WaitCopies={reportItem.GetItemValue("WaitCopies")} " +
                        $"CumCopies={reportItem.GetItemValue("CumCopies")} " +
                        $"LegQty={reportItem.GetItemValue("LegQtyA")}:{reportItem.GetItemValue("LegQtyB")}:{reportItem.GetItemValue("LegQtyC")}:{reportItem.GetItemValue("LegQtyD")}:{reportItem.GetItemValue("LegQtyE")} " +
                        $"ExecType={reportItem.GetItemValue("ExecType")}"
                    );
                    var spreadReport = FetchSpreadReport(reportItem);
                    if (spreadReport != null)
                    {
                        var workSetDataContext = new SpreadReportWorkSetDataContext()
                        {
                            Key = spreadReport.ToChannelKey(),
                            Value = spreadReport,
                        };
                        _orderWorkSet.Feed(workSetDataContext);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        public List<string> GetSubOrderReportID(string ReportID)
        {
            // An unknown ReportID gives a new empty list instead of null.
            if (_executionReport_all.ContainsKey(ReportID))
            {
                return _executionReport_all[ReportID].SubIds;
            }
            else
            {
                return new List<string>();
            }

        }
        #endregion SpreadReport

        #region ReportReset

        public void TradeAPI_OnReportReset()
        {
            // This list is used only for the count in the log line. The reload itself happens in
            // DoReportReset.
            var reports = new TCTradeWrapperAPILib.RPTReports();
            _tradeApi.GetReportData((int)TCTradeWrapperAPILib.eTCReportCategory.NormalReport, "", reports);
            _logManager.Info($"[{_shortID}] TCoreOrderService TradeAPI_OnReportReset count={reports.Count}");

            // Disposing the reload timer stops further ticks from it, and the field is set to
            // null.
            if (reloadTimer_queryOrder != null)
            {
                reloadTimer_queryOrder.Dispose();
                reloadTimer_queryOrder = null;
            }

            // These steps run in a fixed order: rebuild the reports, clear the leaves counts,
            // recover reports, recompute working quantities, and only then resume the
            // leaves-quantity worker so it runs on the new counts.
            DoReportReset();

            ClearLeavesQty();   // Report.csv LeavesQty計數

            RecoveringReport();

            SetWorkingQty();   // Report.csv LeavesQty計數

            leavesqtyWorker.Resume();   // Report.csv LeavesQty計數
        }

        #endregion ReportReset
    }
}
