/*
 * Routes strategy messages, received as dynamic dictionaries, into this view's grids and profit
 * totals. A message is handled only when its tag and strategy type match this view; MsgType then
 * picks the branch. Report, Order and Scanner messages update a cached row view model, or create
 * one and insert it at the top of its grid list on the UI thread. ClearReport and Profit work on
 * the position rows cached in m_dicReportData, and TotalProfit formats the cost and PnL text and
 * colour. Any exception is logged and does not leave the method.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using OptionLottery.ViewModels;

namespace OptionLottery.Views
{
    /// <summary>
    /// OpenLotteryView.xaml 的互動邏輯
    /// 開獎行為的視窗呈現端
    /// </summary>
    public partial class OpenLotteryView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// 接收策略回報資訊
        /// </summary>
        /// <param name="dyReport"></param>
        public void ReportUpdate(dynamic dyReport)
        {
            // Every step sits inside this try. A bad message, such as a tag with no underscore
            // (Split()[1] is then out of range), is logged by the catch below and is otherwise
            // dropped.
            try
            {
                string strategyType = dyReport["StrategyType"];
                // The second underscore-separated part of the tag must equal m_strHashCode. For
                // example, "X_abc_1" yields "abc".
                string strategyTag = dyReport["StrategyTag"];
                //接收端,非此TAG不處理
                if (strategyTag.Split('_')[1].Equals(m_strHashCode) && strategyType.Equals("OpenLottery"))
                {
                    //依訊息類型分配更新資料
                    string msgType = dyReport["MsgType"];
                    if (msgType.Equals("Report"))
                    {
                        string id = dyReport["StrategyID"];
                        string strategyId = dyReport["StrategySN"];
                        // Position rows are keyed by Data.Symbol within each StrategyID. The next
                        // line drops the report unless its StrategySN equals the SN recorded for
                        // that ID, so reports from an earlier run of the same ID are ignored.
                        string stamp = dyReport["Data"]["Symbol"];
                        //非目前策略序號的話跳出
                        if (!m_dicStrategyID_SN.ContainsKey(id) || !m_dicStrategyID_SN[id].Equals(strategyId)) return;
                        // The inner per-symbol map is created on the first report for an ID.
                        if (!m_dicReportData.ContainsKey(id)) m_dicReportData.Add(id, new Dictionary<string, ReportDataViewModel>());
                        Dictionary<string, ReportDataViewModel> dicSymbol = m_dicReportData[id];
                        if (dicSymbol.ContainsKey(stamp))
                        {
                            // Known rows are updated in place, so the grid list is not touched.
                            dicSymbol[stamp].Update(dyReport);
                        }
                        else
                        {
                            ReportDataViewModel reportChild = new ReportDataViewModel();
                            reportChild.Update(dyReport);
                            dicSymbol.Add(stamp, reportChild);

                            // Invoke runs the insert on the UI thread and blocks until it
                            // finishes. Inserting at index 0 keeps the newest row at the top.
                            System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.listPositionDataGrid.Insert(0, reportChild); });
                        }
                    }
                    else if (msgType.Equals("Order"))
                    {
                        // Set to true when this order starts a new segment, meaning it differs
                        // from the current top row.
                        bool coverSeg = false;

                        string id = dyReport["StrategyID"];
                        string strategyId = dyReport["StrategySN"];
                        string stamp = dyReport["Data"]["Stamp"];
                        string symbol = dyReport["Data"]["Symbol"];
                        string action = dyReport["Data"]["Action"];
                        //如果最上面一筆的時間點不同要進行分段
                        if (ViewModel.listOrderRecordDataGrid.Count > 0)
                        {
                            // Index 0 holds the most recent insert. If the top row's stamp is
                            // "0930" and this one is "0931", or the SNs differ, the new row is
                            // marked as a segment start. An empty list never starts a segment.
                            string oldStamp = ViewModel.listOrderRecordDataGrid[0].Stamp;
                            if (!stamp.Equals(oldStamp)) coverSeg = true;

                            string oldstrategyId = ViewModel.listOrderRecordDataGrid[0].StrategySN;
                            if (!strategyId.Equals(oldstrategyId)) coverSeg = true;
                        }

                        // For ID "A", SN "7", symbol "S1", action "B" and stamp "0930" the key is
                        // "A_7_S1_B_0930". A repeat of the same tuple updates the existing row
                        // instead of adding one.
                        string key = String.Format("{0}_{1}_{2}_{3}_{4}", id, strategyId, symbol, action, stamp);
                        if (m_dicOrderData.ContainsKey(key))
                        {
                            m_dicOrderData[key].Update(dyReport);
                        }
                        else
                        {
                            OrderDataViewModel orderChild = new OrderDataViewModel();
                            orderChild.Update(dyReport);
                            // SegType is set only when a row is created. Later updates to the row
                            // leave it unchanged.
                            if (coverSeg) orderChild.SegType = 1;
                            m_dicOrderData[key] = orderChild;
                            System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.listOrderRecordDataGrid.Insert(0, orderChild); });
                        }
                    }
                    else if (msgType.Equals("Scanner"))
                    {
                        string id = dyReport["StrategyID"];
                        string strategyId = dyReport["StrategySN"];
                        string stamp = dyReport["Data"]["Stamp"];
                        bool coverSeg = false;
                        // Scanner rows use the same segmenting rule as orders, checked against the
                        // top scanner row.
                        if (ViewModel.listScannerRecordDataGrid.Count > 0)
                        {
                            string oldStamp = ViewModel.listScannerRecordDataGrid[0].Stamp;
                            if (!stamp.Equals(oldStamp)) coverSeg = true;

                            string oldstrategyId = ViewModel.listScannerRecordDataGrid[0].StrategySN;
                            if (!strategyId.Equals(oldstrategyId)) coverSeg = true;
                        }

                        string symbol = dyReport["Data"]["Symbol"];
                        // Unlike the order key, this key has no action, so one row is kept per ID,
                        // SN, symbol and stamp.
                        string key = String.Format("{0}_{1}_{2}_{3}", id, strategyId, symbol, stamp);
                        if (m_dicSannerData.ContainsKey(key))
                        {
                            m_dicSannerData[key].Update(dyReport);
                        }
                        else
                        {
                            ScannerDataViewModel scannerChild = new ScannerDataViewModel();
                            scannerChild.Update(dyReport);
                            if (coverSeg) scannerChild.SegType = 1;
                            m_dicSannerData[key] = scannerChild;
                            System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.listScannerRecordDataGrid.Insert(0, scannerChild); });
                        }
                    }
                    else if (msgType.Equals("ClearReport"))
                    {
                        string id = dyReport["StrategyID"];

                        if (m_dicReportData.ContainsKey(id))
                        {
                            Dictionary<string, ReportDataViewModel>.ValueCollection vcs = m_dicReportData[id].Values;
                            foreach (ReportDataViewModel rdvm in vcs)
                            {
                                // Each row is removed on the UI thread through its own Invoke
                                // call. Dropping the ID afterwards means the next Report for it
                                // rebuilds the map from scratch.
                                System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.listPositionDataGrid.Remove(rdvm); });
                            }
                            m_dicReportData.Remove(id);
                        }
                    }
                    else if (msgType.Equals("Profit"))
                    {
                        string id = dyReport["StrategyID"];
                        string symbol = dyReport["Data"]["Symbol"];
                        if (m_dicReportData.ContainsKey(id))
                        {
                            Dictionary<string, ReportDataViewModel> dicSymbol = m_dicReportData[id];
                            if (dicSymbol.ContainsKey(symbol))
                            {
                                // Profit only updates rows that already exist. An unknown ID or
                                // symbol is ignored and no row is created.
                                dicSymbol[symbol].UpdateProfit(dyReport);
                            }
                        }
                    }
                    else if (msgType.Equals("TotalProfit"))
                    {
                        int cost = 0;
                        decimal pnl = new decimal();
                        string strCost = dyReport["Data"]["Cost"];
                        // If parsing fails, cost stays 0. The PnL parse below behaves the same
                        // way.
                        int.TryParse(strCost, out cost);
                        string strPnL = dyReport["Data"]["PnL"];
                        decimal.TryParse(strPnL, out pnl);
                        // N0 adds group separators with no decimals, for example 12345 becomes
                        // "12,345" under common cultures.
                        ViewModel.TextCost = cost == 0 ? "0" : cost.ToString("N0");
                        if (pnl == decimal.Zero)
                        {
                            ViewModel.TextPnL_Foreground = OptionLotteryModule.Foreground_Par;
                            ViewModel.TextPnL = "0";
                        }
                        else if (pnl > decimal.Zero)
                        {
                            ViewModel.TextPnL_Foreground = OptionLotteryModule.Foreground_Up;
                            // With pnl 500 and cost 10000 this gives "+ 500" followed by 0.05
                            // formatted as a two-decimal percentage in brackets. A zero cost shows
                            // the amount only, which avoids dividing by zero.
                            ViewModel.TextPnL = (cost == 0) ? String.Format("+ {0}", pnl) : String.Format("+ {0}({1})", pnl, (pnl / cost).ToString("P2"));
                        }
                        else if (pnl < decimal.Zero)
                        {
                            ViewModel.TextPnL_Foreground = OptionLotteryModule.Foreground_Down;
                            // The amount is written as its absolute value after a "- " prefix. The
                            // percentage part is pnl/cost as computed.
                            ViewModel.TextPnL = (cost == 0) ? String.Format("- {0}", Math.Abs(pnl)) : String.Format("- {0}({1})", Math.Abs(pnl), (pnl / cost).ToString("P2"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the log under the
                // name "ReportUpdate".
                WriteLog(String.Format("{0}", ex), true, "ReportUpdate");
            }
        }
    }
}
