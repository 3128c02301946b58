/*
 * Builds per-symbol closed-position summaries for an account, handles execution reports and report
 * resets from the trade API, turns raw reports into display rows, and creates or updates account
 * toggle buttons. Execution reports are fetched by ID, cached in Common.reportMap and queued to a
 * worker that is started on first use. A reset stops the workers, empties both report queues and
 * posts a marker item to the account-update queue. Closed-position summaries are rebuilt from
 * Common.closedPositionDatas, and the shared summary collections are touched only on the
 * Dispatcher thread. AddBtn keeps button check state in step with Common.dict_groupID_showAcc and,
 * for the last account, refreshes every data view.
 */
#pragma warning disable 4014
#pragma warning disable 414
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using TCoreAPI;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Rebuilds the summary rows for one account key "BrokerID-Account" in three steps. It
        /// drops the account's old rows from Common.closedPositionSummary and
        /// Common.dic_closedPositionSummary. It then folds every matching record of
        /// Common.closedPositionDatas into one row per symbol. Finally it turns the summed prices
        /// into averages and publishes the rows. Clearing and publishing each run inline when
        /// already on the Dispatcher thread and are otherwise posted with BeginInvoke. The posted
        /// parts have their own catch because they run after this method returns.
        /// </summary>
        private void CreateClosedPositionSummary(string AccMask)
        {
            try
            {
                if (Dispatcher.CheckAccess() == true)
                {
                    // ToList snapshots the list so that Remove inside the loop does not break the
                    // enumerator; rows match only on the exact "BrokerID-Account" text.
                    foreach (ClosedPositionData data in Common.closedPositionSummary.ToList())
                    {
                        if ((data.BrokerID + "-" + data.Account) == AccMask)
                        {
                            Common.closedPositionSummary.Remove(data);
                        }
                    }

                    // Dictionary keys are built as "BrokerID-Account-Symbol" when rows are
                    // published, so a substring match on the mask selects this account's keys;
                    // Keys.ToList is needed for the same reason as the snapshot above.
                    foreach (string key in Common.dic_closedPositionSummary.Keys.ToList())
                    {
                        if (key.Contains(AccMask) == true)
                        {
                            Common.dic_closedPositionSummary.Remove(key);
                        }
                    }
                }
                else
                {
                    // This post and the later publishing post both use Normal priority, so they
                    // run in order on the Dispatcher queue. The old rows are therefore removed
                    // before the new ones are added, even though aggregation goes on meanwhile on
                    // this thread.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (ClosedPositionData data in Common.closedPositionSummary.ToList())
                            {
                                if ((data.BrokerID + "-" + data.Account) == AccMask)
                                {
                                    Common.closedPositionSummary.Remove(data);
                                }
                            }

                            foreach (string key in Common.dic_closedPositionSummary.Keys.ToList())
                            {
                                if (key.Contains(AccMask) == true)
                                {
                                    Common.dic_closedPositionSummary.Remove(key);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }

                // qty and point are keyed by Account + BrokerID + Symbol with no separator. qty
                // collects the total closed volume per symbol, and point holds the decimal places
                // used to round its average price.
                List<ClosedPositionData> list_summary = new List<ClosedPositionData>();
                Dictionary<string, long> qty = new Dictionary<string, long>();
                Dictionary<string, int> point = new Dictionary<string, int>();

                // The lock covers only the read of closedPositionDatas; the summaries stay private
                // to this call until they are published.
                lock (Common.closedPositionDatas)
                {
                    foreach (ClosedPositionData data in Common.closedPositionDatas)
                    {
                        ClosedPositionData summary = null;

                        if ((data.BrokerID + "-" + data.Account) == AccMask)
                        {
                            // Linear search for an existing summary of the same symbol. The first
                            // record of a symbol creates it and sets its qty and point entries to
                            // 0, so later lookups by that key never miss.
                            foreach (ClosedPositionData data2 in list_summary)
                            {
                                if (((data2.BrokerID + "-" + data2.Account) == AccMask) &&
                                    (data2.Symbol == data.Symbol))
                                {
                                    summary = data2;
                                    break;
                                }
                            }

                            if (summary == null)
                            {
                                summary = new ClosedPositionData();
                                summary.Account = data.Account;
                                summary.AccountName = data.AccountName;
                                summary.BrokerID = data.BrokerID;
                                summary.BrokerName = data.BrokerName;
                                summary.Symbol = data.Symbol;
                                qty[summary.Account + summary.BrokerID + summary.Symbol] = 0;
                                list_summary.Add(summary);
                                point[summary.Account + summary.BrokerID + summary.Symbol] = 0;
                            }

                            // Int64.MinValue marks an empty value, so every field read in this
                            // step becomes 0 before summing. A summary created just above relies
                            // on this while its fields still hold that marker.
                            decimal closeProfitByDate = summary.CloseProfitByDate == Int64.MinValue ? 0 : summary.CloseProfitByDate;
                            decimal closeProfitByDate2 = data.CloseProfitByDate == Int64.MinValue ? 0 : data.CloseProfitByDate;
                            decimal closeProfitByTrade = summary.CloseProfitByTrade == Int64.MinValue ? 0 : summary.CloseProfitByTrade;
                            decimal closeProfitByTrade2 = data.CloseProfitByTrade == Int64.MinValue ? 0 : data.CloseProfitByTrade;
                            summary.CloseProfitByDate = closeProfitByDate + closeProfitByDate2;
                            summary.CloseProfitByTrade = closeProfitByTrade + closeProfitByTrade2;
                            summary.LongLots += data.LongLots;
                            summary.ShortLots += data.ShortLots;

                            // Fee and Tax are summed the same way, with Int64.MinValue read as 0
                            // on both sides.
                            decimal Fee = summary.Fee == Int64.MinValue ? 0 : summary.Fee;
                            decimal Fee2 = data.Fee == Int64.MinValue ? 0 : data.Fee;
                            summary.Fee = Fee + Fee2;

                            decimal Tax = summary.Tax == Int64.MinValue ? 0 : summary.Tax;
                            decimal Tax2 = data.Tax == Int64.MinValue ? 0 : data.Tax;
                            summary.Tax = Tax + Tax2;

                            long LongAvgPrice = data.LongAvgPrice == Int64.MinValue ? 0 : data.LongAvgPrice;
                            long ShortAvgPrice = data.ShortAvgPrice == Int64.MinValue ? 0 : data.ShortAvgPrice;
                            // qty adds this record's CloseVolume whether the record has a long
                            // price, a short price or neither, so the later division uses the
                            // symbol's whole closed volume.
                            long CloseVolume = Convert.ToInt64(data.CloseVolume);
                            qty[summary.Account + summary.BrokerID + summary.Symbol] = CloseVolume + qty[summary.Account + summary.BrokerID + summary.Symbol];

                            // The long price is accumulated as price × volume, so the summary
                            // holds a volume-weighted sum. For example, records at 100 with volume
                            // 2 and at 110 with volume 1 give 200 and then 310.
                            if (LongAvgPrice > 0)
                            {
                                // Decimal places come from the text after '.', so "123.45" gives 6
                                // − 3 − 1 = 2. A string without '.' gives its full length because
                                // IndexOf returns -1. Each priced record overwrites the key's
                                // value, so the last one processed wins.
                                int point2 = data.LongAvgPriceString.Length - data.LongAvgPriceString.IndexOf('.') - 1;
                                point[summary.Account + summary.BrokerID + summary.Symbol] = point2;

                                long LongAvgPrice2 = summary.LongAvgPrice;

                                // A stored value of 0 or below, including the MinValue marker,
                                // counts as no running sum yet, so the product replaces it instead
                                // of being added to it.
                                if (LongAvgPrice2 > 0)
                                {
                                    summary.LongAvgPrice = (LongAvgPrice * CloseVolume) + LongAvgPrice2;
                                }
                                else
                                {
                                    summary.LongAvgPrice = LongAvgPrice * CloseVolume;
                                }
                            }

                            // The short side is accumulated the same way. It writes the same point
                            // entry, so a short price processed after a long one sets the rounding
                            // for both sides.
                            if (ShortAvgPrice > 0)
                            {
                                int point2 = data.ShortAvgPriceString.Length - data.ShortAvgPriceString.IndexOf('.') - 1;
                                point[summary.Account + summary.BrokerID + summary.Symbol] = point2;

                                long ShortAvgPrice2 = summary.ShortAvgPrice;

                                if (ShortAvgPrice2 > 0)
                                {
                                    summary.ShortAvgPrice = (ShortAvgPrice * CloseVolume) + ShortAvgPrice2;
                                }
                                else
                                {
                                    summary.ShortAvgPrice = ShortAvgPrice * CloseVolume;
                                }
                            }

                            // The colour code follows the running total after this record: 0 for
                            // zero, 1 for positive, 2 for negative. For example, a total of -5
                            // gives 2.
                            int ColorProfit1 = 0;

                            if (closeProfitByDate + closeProfitByDate2 == 0)
                            {
                                ColorProfit1 = 0;
                            }
                            else if (closeProfitByDate + closeProfitByDate2 > 0)
                            {
                                ColorProfit1 = 1;
                            }
                            else if (closeProfitByDate + closeProfitByDate2 < 0)
                            {
                                ColorProfit1 = 2;
                            }

                            summary.ColorCloseProfitByDate = ColorProfit1;

                            // Same three-way code, applied to the per-trade profit total.
                            int ColorProfit2 = 0;

                            if (closeProfitByTrade + closeProfitByTrade2 == 0)
                            {
                                ColorProfit2 = 0;
                            }
                            else if (closeProfitByTrade + closeProfitByTrade2 > 0)
                            {
                                ColorProfit2 = 1;
                            }
                            else if (closeProfitByTrade + closeProfitByTrade2 < 0)
                            {
                                ColorProfit2 = 2;
                            }

                            summary.ColorCloseProfitByTrade = ColorProfit2;
                        }
                    }
                }

                // Publishing runs on the Dispatcher thread because it adds to the same collections
                // that were cleared above.
                if (Dispatcher.CheckAccess() == true)
                {
                    foreach (ClosedPositionData data in list_summary)
                    {
                        // decimal.TryParse writes 0 into dValue when the numerator text does not
                        // parse. The starting value of 1 is then lost, and the dValue > 0 test
                        // below skips the division instead.
                        string multiplier = TCoreAPI.Util.GetInstrumentInfo(data.Symbol).Numerator;
                        decimal dValue = 1;
                        decimal.TryParse(multiplier, out dValue);

                        decimal dShortAvgPrice = 0;
                        decimal dLongAvgPrice = 0;

                        // Text that does not parse leaves LongAvgPrice as accumulated; a parsed
                        // value of 0 or less is replaced by the Int64.MinValue marker.
                        if (decimal.TryParse(data.LongAvgPriceString, out dLongAvgPrice))
                        {
                            if (dLongAvgPrice <= 0)
                            {
                                data.LongAvgPrice = Int64.MinValue;
                            }
                            else
                            {
                                // Divides the summed price by the symbol's total closed volume and
                                // rounds to the recorded decimals. Continuing the example, 310 / 3
                                // with 2 places gives 103.33; with a numerator of 1 this becomes
                                // 103.33 × 10000000000, truncated to 1033300000000. A total volume
                                // of 0 makes the decimal division throw, and the catch logs it and
                                // skips the remaining rows.
                                long qty2 = qty[data.Account + data.BrokerID + data.Symbol];
                                int point2 = point[data.Account + data.BrokerID + data.Symbol];
                                dLongAvgPrice = Math.Round(dLongAvgPrice / qty2, point2);

                                if (dValue > 0)
                                {
                                    dLongAvgPrice = dLongAvgPrice / dValue;
                                }

                                data.LongAvgPrice = (long)(dLongAvgPrice * 10000000000);
                            }
                        }

                        // The short side gets the same treatment, using its own text but the same
                        // qty and point entries.
                        if (decimal.TryParse(data.ShortAvgPriceString, out dShortAvgPrice))
                        {
                            if (dShortAvgPrice <= 0)
                            {
                                data.ShortAvgPrice = Int64.MinValue;
                            }
                            else
                            {
                                long qty2 = qty[data.Account + data.BrokerID + data.Symbol];
                                int point2 = point[data.Account + data.BrokerID + data.Symbol];
                                dShortAvgPrice = Math.Round(dShortAvgPrice / qty2, point2);

                                if (dValue > 0)
                                {
                                    dShortAvgPrice = dShortAvgPrice / dValue;
                                }

                                data.ShortAvgPrice = (long)(dShortAvgPrice * 10000000000);
                            }
                        }

                        // The dictionary key includes the symbol, so each account's rows stay
                        // distinct per symbol. Assignment replaces any entry with the same key,
                        // while the list Add does not check for duplicates.
                        Common.dic_closedPositionSummary[data.BrokerID + "-" + data.Account + "-" + data.Symbol] = data;
                        Common.closedPositionSummary.Add(data);
                    }

                    // Runs after all rows are added so that every new summary gets its TodayProfit
                    // filled.
                    SendPosition2ClosedPosition();
                }
                else
                {
                    // Mirrors the inline branch above. It is posted after the clearing operation,
                    // so the removals run first.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (ClosedPositionData data in list_summary)
                            {
                                string multiplier = TCoreAPI.Util.GetInstrumentInfo(data.Symbol).Numerator;
                                decimal dValue = 1;
                                decimal.TryParse(multiplier, out dValue);

                                decimal dShortAvgPrice = 0;
                                decimal dLongAvgPrice = 0;

                                if (decimal.TryParse(data.LongAvgPriceString, out dLongAvgPrice))
                                {
                                    if (dLongAvgPrice <= 0)
                                    {
                                        data.LongAvgPrice = Int64.MinValue;
                                    }
                                    else
                                    {
                                        long qty2 = qty[data.Account + data.BrokerID + data.Symbol];
                                        int point2 = point[data.Account + data.BrokerID + data.Symbol];
                                        dLongAvgPrice = Math.Round(dLongAvgPrice / qty2, point2);

                                        if (dValue > 0)
                                        {
                                            dLongAvgPrice = dLongAvgPrice / dValue;
                                        }

                                        data.LongAvgPrice = (long)(dLongAvgPrice * 10000000000);
                                    }
                                }

                                if (decimal.TryParse(data.ShortAvgPriceString, out dShortAvgPrice))
                                {
                                    if (dShortAvgPrice <= 0)
                                    {
                                        data.ShortAvgPrice = Int64.MinValue;
                                    }
                                    else
                                    {
                                        long qty2 = qty[data.Account + data.BrokerID + data.Symbol];
                                        int point2 = point[data.Account + data.BrokerID + data.Symbol];
                                        dShortAvgPrice = Math.Round(dShortAvgPrice / qty2, point2);

                                        if (dValue > 0)
                                        {
                                            dShortAvgPrice = dShortAvgPrice / dValue;
                                        }

                                        data.ShortAvgPrice = (long)(dShortAvgPrice * 10000000000);
                                    }
                                }

                                Common.dic_closedPositionSummary[data.BrokerID + "-" + data.Account + "-" + data.Symbol] = data;
                                Common.closedPositionSummary.Add(data);
                            }

                            // Called inside the posted delegate so that it sees the rows just
                            // added.
                            SendPosition2ClosedPosition();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the synchronous parts only, such as the aggregation under
                // the lock.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills TodayProfit on each summary row. The value defaults to the row's CloseProfitByDate
        /// and is replaced by the TodayProfit of the first open position in Common.positionDatas
        /// with the same account, broker and symbol. It enumerates Common.closedPositionSummary
        /// directly, and this file calls it only on the Dispatcher thread, where it also changes
        /// that list.
        /// </summary>
        private void SendPosition2ClosedPosition()
        {
            try
            {
                foreach (ClosedPositionData data in Common.closedPositionSummary)
                {
                    data.TodayProfit = data.CloseProfitByDate;

                    // ToList snapshots the open positions so that changes elsewhere during the
                    // scan do not break the enumeration; break keeps the first match.
                    foreach (PositionData data2 in Common.positionDatas.ToList())
                    {
                        if ((data2.Account == data.Account) &&
                            (data2.BrokerID == data.BrokerID) &&
                            (data2.Symbol == data.Symbol))
                        {
                            data.TodayProfit = data2.TodayProfit;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles one execution-report notification by fetching the report with GetReportData. On
        /// a return of 1 it logs the fields, caches the report in Common.reportMap under its ID,
        /// queues it and wakes the consumer worker. Any other return drops a cached entry for that
        /// ID and logs the code.
        /// </summary>
        void TradeAPI_OnExecutionReport(string recReportID)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[TradeAPI_OnExecutionReport] " + recReportID });

            string ReportID = recReportID;
            try
            {
                TCTradeWrapperAPILib.RPTExecutionReport executionReport = Common.GetReportItem();
                int n = TradeAPI.GetReportData(0, ReportID, executionReport);

                if (n == 1)
                {
                    // An empty SpreadType is shown as "0" only in the log line below;
                    // FetchReportData applies the same default separately.
                    string SpreadType = executionReport.GetItemData("SpreadType");

                    if (SpreadType == "")
                    {
                        SpreadType = "0";
                    }

                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[TradeAPI_OnExecutionReport] ●ReportID=" + executionReport.ReportID +
                        " ●OrderID=" + executionReport.OrderID + " ●BrokerID=" + executionReport.BrokerID + " ●Account=" + executionReport.Account +
                        " ●Symbol=" + executionReport.Symbol + " ●SymbolA=" + executionReport.SymbolA + " ●SymbolB=" + executionReport.SymbolB + " ●Price=" + executionReport.Price + " ●StopPrice=" + executionReport.StopPrice + 
                        " ●AvgPrice=" + executionReport.AvgPrice + " ●Side=" + executionReport.Side + " ●OrderType=" + executionReport.OrderType + 
                        " ●OrderQty=" + executionReport.OrderQty + " ●OriginalQty=" + executionReport.OriginalQty + " ●CumQty=" + executionReport.CumQty + 
                        " ●LeavesQty=" + executionReport.LeavesQty + " ●TransactDate=" + executionReport.TransactDate + " ●TransactTime=" + executionReport.TransactTime + 
                        " ●ExecType=" + executionReport.ExecType + " ●ExecTypeText=" + executionReport.ExecTypeText + " ●ErrorCode=" + executionReport.ErrorCode + 
                        " ●TimeInForce=" + executionReport.TimeInForce + " ●PositionEffect=" + executionReport.PositionEffect + " ●TouchPrice=" + executionReport.GetItemData("TouchPrice") +
                        " ●TouchCondition=" + executionReport.TouchCondition + " ●TrailingAmount=" + executionReport.TrailingAmount + " ●TriggeredPrice=" + executionReport.TriggeredPrice +
                        " ●SlicedType=" + executionReport.GetItemData("SlicedType") + " ●UserKey1=" + executionReport.UserKey1 + " ●UserKey2=" + executionReport.UserKey2 +
                        " ●UserKey3=" + executionReport.UserKey3 + " ●SpreadType=" + SpreadType + " ●SetPRIADJ=" + executionReport.GetItemData("SetPRIADJ") + 
                        " ●ChasePrice=" + executionReport.GetItemData("ChasePrice") });

                    // A repeated ID replaces its map entry, while the queue receives a second
                    // item.
                    Common.reportMap[ReportID] = executionReport;

                    executionReportQueue.Enqueue(executionReport);

                    // The worker is created on the first report and again after each reset, which
                    // sets the field back to null; otherwise Resume is called on the existing
                    // worker.
                    if (worker_executionReport == null)
                    {
                        worker_executionReport = new Worker_OnExecutionReport();
                        worker_executionReport.Start();
                    }
                    else
                    {
                        worker_executionReport.Resume();
                    }
                }
                else
                {
                    // TryRemove runs only when the key is present, and the removed value is
                    // discarded.
                    if (Common.reportMap.ContainsKey(ReportID))
                    {
                        TCTradeWrapperAPILib.RPTExecutionReport value;
                        Common.reportMap.TryRemove(ReportID, out value);
                    }

                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[TradeAPI_OnExecutionReport] (" + n + ") ReportID = " + recReportID });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Turns an execution report into a ReportData row of display strings. Date and time arrive
        /// as integers and are converted from UTC to local time, and prices are formatted through
        /// TCoreAPI.Util. The method returns null if an exception occurs before the ReportData is
        /// built, and a partly filled row if one occurs afterwards, because the outer catch only
        /// logs.
        /// </summary>
        private ReportData FetchReportData(TCTradeWrapperAPILib.RPTExecutionReport report)
        {
            ReportData data = null;

            try
            {
                string mysqlExecDate = "";
                string mysqlExecTime = "";

                // TransactTime is an integer in hhmmss form, so 93005 gives 9, 30 and 5 and
                // formats as "09:30:05". With no date, DateTime.Parse applies the current date
                // before the UTC-to-local shift, and the date column shows "-". A parse failure
                // blanks only the time.
                if (report.TransactDate == 0)
                {
                    try
                    {
                        mysqlExecDate = "-";

                        //By Default TCoreServer will return UTC date-time
                        mysqlExecTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        mysqlExecTime = DateTime.SpecifyKind(DateTime.Parse(mysqlExecTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception ex)
                    {
                        mysqlExecTime = "";
                    }
                }
                else
                {
                    // A date of eight or more digits becomes "yyyy/MM/dd" built from its first
                    // eight digits and is then converted to local time. Fewer digits are left as
                    // they are and skip the conversion, so their time stays in UTC. The local date
                    // can differ from the reported one when the shift crosses midnight.
                    mysqlExecDate = report.TransactDate.ToString();

                    //By default TCoreServer will return UTC date-time
                    try
                    {
                        if (mysqlExecDate.Length >= 8)
                        {
                            mysqlExecDate = mysqlExecDate.Substring(0, 4) + "/" + mysqlExecDate.Substring(4, 2) + "/" + mysqlExecDate.Substring(6, 2);
                        }

                        mysqlExecTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);

                        if (mysqlExecDate.Length == 10)
                        {
                            DateTime dt = DateTime.SpecifyKind(DateTime.Parse(mysqlExecDate + " " + mysqlExecTime), DateTimeKind.Utc);

                            DateTime localdt = dt.ToLocalTime();

                            mysqlExecDate = localdt.ToString("yyyy/MM/dd");
                            mysqlExecTime = localdt.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed parse keeps mysqlExecDate as already formatted and leaves the
                        // time column empty.
                        mysqlExecTime = "";
                    }
                }

                // Only order types '5' and '6' put their TrailingAmount text into touchprice;
                // other types leave it empty.
                string touchprice = "";

                if ((report.OrderType == '5') || (report.OrderType == '6'))
                {
                    if (touchprice != "")
                    {
                        touchprice += ",";
                    }

                    touchprice += report.TrailingAmount.ToString();
                }

                // The report's stop price is kept unless it is missing (0 or Int64.MinValue). In
                // that case, for order types other than '2', a ConditionString of exactly three
                // space-separated tokens supplies one from its third token, scaled by 10000000000
                // and truncated. For example, a third token of 12.5 gives 125000000000.
                long stopPrice = report.StopPrice;
                string conditionText = report.GetItemData("ConditionString");

                if ((report.StopPrice == 0) || (report.StopPrice == Int64.MinValue))
                {
                    if ((string.IsNullOrEmpty(conditionText) == false) && (report.OrderType != '2'))
                    {
                        string[] arr2 = conditionText.Split(' ');

                        if ((arr2.Length == 3))
                        {
                            decimal stopval = 0;

                            if (decimal.TryParse(arr2[2], out stopval))
                            {
                                stopPrice = (long)(stopval * 10000000000);
                            }
                        }
                    }
                }

                // SlicedType falls back to 0 when the item text does not parse, because TryParse
                // writes 0 on failure.
                int SlicedType = 0;
                int.TryParse(report.GetItemData("SlicedType"), out SlicedType);

                string spreadType = report.GetItemData("SpreadType");

                if (spreadType == "")
                {
                    spreadType = "0";
                }

                string spreadTypeString = report.GetItemData("SpreadTypeString");

                // tickPoint counts the decimals of the parsed TickSize, and decimal keeps the
                // scale of its input: "0.05" gives 2, "0.050" gives 3 and a whole-number tick
                // gives 0. The average price is then formatted with one more decimal than the
                // tick. If TickSize does not parse, the plain ConvertToDisplay formatting is used
                // instead. In both cases an AvgPrice of Int64.MinValue shows as "-".
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                int tickPoint = -1;
                decimal tickSize = 0;

                string avgprice = "";

                if (decimal.TryParse(info.TickSize, out tickSize))
                {
                    string priceStr = tickSize.ToString();

                    if (priceStr.IndexOf('.') > 0)
                    {
                        tickPoint = priceStr.Length - priceStr.IndexOf('.') - 1;
                    }
                    else
                    {
                        tickPoint = 0;
                    }

                    avgprice = (report.AvgPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, tickPoint + 1);
                }
                else
                {
                    avgprice = (report.AvgPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                }

                string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;

                // A SendQty that does not parse is set to 0 explicitly.
                int sendQty = 0;

                if (int.TryParse(report.GetItemData("SendQty"), out sendQty) == false)
                {
                    sendQty = 0;
                }

                // A strategy text with more than two '_'-separated parts is reduced to its third
                // part, so "a_b_c_d" gives "c"; fewer parts keep the whole text.
                string postgresStrategy = report.Strategy;
                string[] arr = postgresStrategy.Split('_');

                if (arr.Length > 2)
                {
                    postgresStrategy = arr[2];
                }

                // A stop price of 0 or Int64.MinValue shows as "-" instead of the formatted value.
                string strStopPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, stopPrice);

                if ((stopPrice == Int64.MinValue) || (stopPrice == 0))
                {
                    strStopPrice = "-";
                }

                // Negative OrderQty, CumQty and OriginalQty are shown as 0. Strike price and
                // CallPut are filled only for symbols starting with "TC.O.", and a negative strike
                // shows as empty.
                data = new ReportData(mysqlExecDate, mysqlExecTime, report.BrokerID, report.Account, report.ReportID,
                    TCoreAPI.Util.GetProductShowName(report.Symbol), report.Side.ToString(), report.PositionEffect,
                    report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType),
                    report.OrderQty < 0 ? 0 : report.OrderQty,
                    report.CumQty < 0 ? 0 : report.CumQty,
                    strStopPrice,
                    TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price),
                    avgprice,
                    report.ExecType.ToString(), report.ExecTypeText, report.OrderID, report.OrderType, report.TimeInForce, report.OrderID, postgresStrategy, report.GetItemData("ItsOdSeq"),
                    report.ExecType,
                    report.LeavesQty, report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                    report.Symbol.StartsWith("TC.O.") ? report.CallPut : "", report.Symbol, report.SymbolA, report.SymbolB, report.Group, report.TouchCondition, report.OriginalQty < 0 ? 0 : report.OriginalQty,
                    report.ErrorCode, SlicedType, postgresStrategy, touchprice, spreadType, spreadTypeString, SetPRIADJ, report.UserKey3,
                    report.DayTrade, sendQty, report.GetItemData("OptCombID"));

                data.Side = report.Side;
                data.TradeSymbol = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).Instrument;
                data.ChasePrice = report.GetItemData("ChasePrice");

                // A failure of GetSymbolName is logged and leaves the ProductName set by the
                // constructor; an empty name also keeps that value.
                string name = "";

                try
                {
                    name = TCoreAPI.Util.GetSymbolName(report.Symbol);
                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }

                if (name != "")
                {
                    data.ProductName = name;
                }

                // For symbols starting with "TC.S", the text of Product followed by a space is
                // removed from the product name.
                if (data.Symbol.StartsWith("TC.S") == true)
                {
                    data.ProductName = data.ProductName.Replace(data.Product + " ", "");
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }

            return data;
        }


        /// <summary>
        /// Clears local report processing after the trade API signals a report reset. It reads all
        /// reports into an RPTReports only to log their count, and stops and drops both workers. It
        /// then discards whatever is still in executionReportQueue and reportQueue and queues an
        /// account-update item for the account-update worker.
        /// </summary>
        public void TradeAPI_OnReportReset()
        {
            try
            {
                // Without a TradeAPI, nothing is cleared or queued.
                if (TradeAPI == null)
                {
                    return;
                }

                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                TradeAPI.GetReportData(3, "", reports);

                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[TradeAPI_OnReportReset] reports.Count = " + reports.Count });

                // Setting the fields to null makes the next execution report create and start a
                // fresh Worker_OnExecutionReport instead of resuming the stopped one.
                if (worker_executionReport != null)
                {
                    worker_executionReport.Stop();
                    worker_executionReport = null;
                }

                if (worker_report != null)
                {
                    worker_report.Stop();
                    worker_report = null;
                }

                TCTradeWrapperAPILib.RPTExecutionReport executionReport;

                // These empty loops drain the queues, and the dequeued items are dropped.
                while (executionReportQueue.TryDequeue(out executionReport))
                {

                }

                ReportData report;

                while (reportQueue.TryDequeue(out report))
                {

                }

                // The item carries dataType 99, a null account mask and an item count of zero.
                OnAccountUpdateStruct onAccountUpdateStruct = new OnAccountUpdateStruct();
                onAccountUpdateStruct.dataType = 99;
                onAccountUpdateStruct.AccMask = null;
                onAccountUpdateStruct.itemCount = 0;

                onAccountUpdateQueue.Enqueue(onAccountUpdateStruct);

                // Uses the same start-or-resume pattern as the execution-report worker.
                if (worker_OnAccountUpdate == null)
                {
                    worker_OnAccountUpdate = new Worker_OnAccountUpdate();
                    worker_OnAccountUpdate.Start();
                }
                else
                {
                    worker_OnAccountUpdate.Resume();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void TradeAPI_OnExecTCReport(string ReportID)
        {

        }

        /// <summary>
        /// 用來操作帳號選擇區域，增減帳戶按鈕
        /// </summary>
        public void AddBtn(TCTradeWrapperAPILib.ADIAccount acc, bool isGroupAccount, bool isLast)
        {
            // Finds or creates the toggle button for one account in the group panel or the normal
            // panel and sets its check state from the saved selections and the default account. It
            // also keeps Common.dict_groupID_showAcc[groupID] in step and, for the last account,
            // refreshes every data view.
            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[AddBtn] BrokerID=" + acc.BrokerID + " Account=" + acc.Account + " LoginID=" + acc.LoginID + " Status=" + acc.Status+" isGroupAccount="+isGroupAccount.ToString()+ " isLast=" + isLast.ToString() });

            // The whole body runs through sync.Send. While the control is not visible it returns
            // without adding a button, and exceptions are logged inside.
            sync.Send((obj) =>
            {
                try
                {
                    if (this.Visibility != System.Windows.Visibility.Visible)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[AddBtn] Visibility is not Visible!!" });
                        return;
                    }

                    ToggleButton targetBtn = null;

                    //檢查是否已有account的Toggle按鈕，如果存在就使用已存在的，如果不存在就創一個新的
                    if (isGroupAccount)
                    {
                        // Buttons are matched by their Tag "BrokerID-Account". The loop does not
                        // break, so the last matching button is used.
                        foreach (ToggleButton tBtn in wrapPanel_Group.Children)
                        {
                            if (tBtn.Tag.ToString() == (acc.BrokerID + "-" + acc.Account))
                            {
                                targetBtn = tBtn;
                            }
                        }
                    }
                    else
                    {
                        foreach (ToggleButton tBtn in wrapPanel.Children)
                        {
                            if (tBtn.Tag.ToString() == (acc.BrokerID + "-" + acc.Account))
                            {
                                targetBtn = tBtn;
                            }
                        }
                    }

                    // Turns the type letters into a slash-separated label: each character gets a
                    // "/" appended, the last slash is cut off, and S, F and O are replaced by
                    // resource texts. For example, "SF" becomes "S/F/", then "S/F", then
                    // "Stock/Future" with the fallback texts. An empty AccountType makes the
                    // Substring throw, which the catch logs.
                    string strType = Regex.Replace(acc.AccountType, @".{1}", "$0/").Trim();
                    strType = strType.Substring(0, strType.Length - 1);
                    strType = strType.Replace("S", Func.GetResource(@"AccountType.S", "Stock").ToString());
                    strType = strType.Replace("F", Func.GetResource(@"AccountType.F", "Future").ToString());
                    strType = strType.Replace("O", Func.GetResource(@"AccountType.O", "Option").ToString());

                    string str_acc = "";

                    // Accounts with the "1999_" or "1998_" prefix keep their full text. Others
                    // drop everything up to and including the first "-", and an account without
                    // "-" is kept whole because IndexOf returns -1.
                    if (acc.Account.StartsWith("1999_") || acc.Account.StartsWith("1998_"))
                    {
                        str_acc = acc.Account + " (" + acc.AccountName + ") (" + strType + ")";
                    }
                    else
                    {
                        str_acc = acc.Account.Substring(acc.Account.IndexOf("-") + 1) + " (" + acc.AccountName + ") (" + strType + ")";
                    }

                    // A new button gets the Tag used for matching and the shared click handler; an
                    // existing button keeps its content and style.
                    if (targetBtn == null)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[AddBtn] new ToggleButton" });
                        //宣告一個新的Toggle按鈕，依照帳號設定名稱、內容及樣式等等
                        targetBtn = new ToggleButton();
                        targetBtn.Tag = acc.BrokerID + "-" + acc.Account;
                        targetBtn.Click += tBtn_Click;

                        if (isGroupAccount)
                        {
                            targetBtn.Content = String.Format("{0} {1}", strType, acc.Account);
                            targetBtn.Style = (Style)Func.GetResource("MyToggleButtonRedStyle", null);
                        }
                        else
                        {
                            // A show name stored in dict_brokerAcc_showName for this account
                            // replaces the generated label.
                            if (dict_brokerAcc_showName.ContainsKey(acc.BrokerID + "-" + acc.Account))
                            {
                                targetBtn.Content = dict_brokerAcc_showName[acc.BrokerID + "-" + acc.Account];
                            }
                            else
                            {
                                targetBtn.Content = String.Format("{0} {1} ({2})", strType, str_acc, acc.AccountName);
                            }

                            targetBtn.Style = (Style)(Func.GetResource(@"MyToggleButtonStyle", null));
                        }

                        //若該Toggle按鈕為群組帳號，就放到wrapPanel_Group
                        //若該Toggle按鈕為一般帳號，就放到wrapPanel
                        if (isGroupAccount)
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[AddBtn] wrapPanel_Group add " + str_acc });
                            wrapPanel_Group.Children.Add(targetBtn);
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[AddBtn] wrapPanel add " + str_acc });
                            wrapPanel.Children.Add(targetBtn);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[AddBtn] new ToggleButton exist!!" });
                    }

                    // A saved selection in either list checks the button; the later steps for
                    // normal accounts can override this.
                    if (list_select_tag_group.Contains(targetBtn.Tag.ToString()))
                        targetBtn.IsChecked = true;
                    if (list_select_tag.Contains(targetBtn.Tag.ToString()))
                        targetBtn.IsChecked = true;

                    if (isGroupAccount == false)
                    {
                        // With a default account set, each normal account button is checked only
                        // if it is that account, which overrides the saved selection above. The
                        // default is added to the group's shown accounts once, and a new entry
                        // sends the tooltip update message.
                        if (default_BrokerAccount != "") //若預設帳號不為空
                        {
                            targetBtn.IsChecked = default_BrokerAccount == acc.BrokerID + "-" + acc.Account; //符合時才將目前Toggle Button設為自動選取

                            if (targetBtn.IsChecked == true)
                            {
                                if (Common.dict_groupID_showAcc[groupID].Contains(default_BrokerAccount) == false)
                                {
                                    Common.dict_groupID_showAcc[groupID].Add(default_BrokerAccount);
                                    Func.SendMessage(this, Define.MessageType.DATA, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                }
                            }
                        }
                        else
                        {
                            // With no default, a normal account is checked automatically only
                            // while no group button is checked. Accounts listed in
                            // list_unchecked_account are unchecked instead. Each newly shown key
                            // is added once and triggers the tooltip update.
                            bool isSelect = false;

                            foreach (ToggleButton targetBtn2 in wrapPanel_Group.Children)
                            {
                                if (targetBtn2.IsChecked == true)
                                {
                                    isSelect = true;
                                    break;
                                }
                            }

                            if (isSelect == false)
                            {
                                if (this.list_unchecked_account.Contains(targetBtn.Tag.ToString()))
                                {
                                    targetBtn.IsChecked = false;
                                }
                                else
                                {
                                    targetBtn.IsChecked = true;

                                    if (targetBtn.IsChecked == true)
                                    {
                                        string key = acc.BrokerID + "-" + acc.Account;

                                        if (Common.dict_groupID_showAcc[groupID].Contains(key) == false)
                                        {
                                            Common.dict_groupID_showAcc[groupID].Add(key);
                                            Func.SendMessage(this, Define.MessageType.DATA, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                        }
                                    }
                                }
                            }
                        }

                        // isLast lets the caller add many accounts and refresh the margin, report,
                        // position, exercise, closed-position, lock, combination and auto-exercise
                        // views only once, at the end.
                        if (isLast)
                        {
                            ShowMarginData();

                            TCoreAPI.Logger.Debug(this, "1 call ShowReportData");
                            ShowReportData();
                            ShowPositionData();
                            ShowExerciseData();
                            ShowClosedPositionData();
                            ShowLockReportData();
                            ShowCombReportData();
                            ShowAutoExerciseData();
                        }
                    }

                    // A checked group button makes the shown accounts match the group's members.
                    // Common.accountGroupDetail lists them as "broker:account", and they are
                    // converted to the "broker-account" key form.
                    if (isGroupAccount)
                    {
                        if (targetBtn.IsChecked == true)
                        {
                            string betnID = targetBtn.Tag.ToString();
                            List<string> list_account = Common.accountGroupDetail[betnID];

                            //先移除 Common.dict_groupID_showAcc 裡不包含在 list_account 裡的項目

                            foreach (string key in Common.dict_groupID_showAcc[groupID].ToList())
                            {
                                // isFound stays true when the shown key matches no member, and the
                                // key is then removed; member entries without ':' are skipped.
                                // ToList allows removal during the loop. Removals send no tooltip
                                // message; only the additions below do.
                                bool isFound = true;

                                foreach (string account in list_account)
                                {
                                    string[] aa = account.Split(new char[] { ':' });
                                    if (aa.Length > 1)
                                    {
                                        string br = aa[0];
                                        string ac = aa[1];
                                        string key3 = br + "-" + ac;

                                        if (key == key3)
                                        {
                                            isFound = false;
                                            break;
                                        }
                                    }
                                }

                                if (isFound)
                                {
                                    Common.dict_groupID_showAcc[groupID].Remove(key);
                                }
                            }


                            //再將 list_account 裡不存  Common.dict_groupID_showAcc 裡的項目加到 Common.dict_groupID_showAcc 裡
                            foreach (string account in list_account)
                            {
                                // Members missing from the shown list are added, and each addition
                                // sends the tooltip update message.
                                string[] aa = account.Split(new char[] { ':' });
                                if (aa.Length > 1)
                                {
                                    string br = aa[0];
                                    string ac = aa[1];
                                    string key = br + "-" + ac;

                                    if (Common.dict_groupID_showAcc[groupID].Contains(key) == false)
                                    {
                                        Common.dict_groupID_showAcc[groupID].Add(key);
                                        Func.SendMessage(this, Define.MessageType.DATA, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }
                                }
                            }
                        }

                        // Same one-time refresh of all views as for normal accounts, run when this
                        // is the last account.
                        if (isLast)
                        {
                            ShowMarginData();

                            TCoreAPI.Logger.Debug(this, "2 call ShowReportData");
                            ShowReportData();
                            ShowPositionData();
                            ShowExerciseData();
                            ShowClosedPositionData();
                            ShowLockReportData();
                            ShowCombReportData();
                            ShowAutoExerciseData();
                        }
                    }

                    //修改當帳戶創新及移除後，全選按鈕會自規掛載或卸載
                    if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                    {
                        // The select-all box is hidden only when both panels are empty.
                        checkBox_all.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        checkBox_all.Visibility = System.Windows.Visibility.Visible;
                    }

                    // SetCheckAllStatus updates the select-all box, and the margin-sum change
                    // message is sent on every call, not only for the last account.
                    SetCheckAllStatus();
                    Func.SendMessage(this, Define.MessageType.DATA, null, "OrderManager_MarginDataSumChange");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }, null);
        }
    }
}
#pragma warning restore 414
#pragma warning restore 4014
