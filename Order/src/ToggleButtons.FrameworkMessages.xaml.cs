/*
 * Handles framework messages for the account toggle-button panel of the order manager.
 * OnFrameworkMessageEx switches on the message's group string and then reloads position, margin,
 * report or closed-position data, changes which accounts are shown, stores per-account MVO/MVS
 * values, or re-notifies bound rows after a display-format change. State is shared through static
 * Common collections keyed by "BrokerID-Account" strings. The list in Common.dict_groupID_showAcc
 * for this control's groupID decides which rows GetPositionData purges and which accounts it
 * queries, and ChangeAccount rebuilds that list and then broadcasts reload and refresh messages.
 * Market-value and leverage recalculations are deferred through one-shot two-second
 * DispatcherTimers.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TCTradeWrapperAPILib;
using Order;
using TCoreAPI;
using I4Framework;
using System.Windows.Threading;
using CommonControl;

namespace Order
{
    // ToggleButtons.xaml 的互動邏輯
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Reloads positions for the accounts visible in this control's group in two phases. First
        /// it removes their existing rows, then it marks each account as loading and asks
        /// TradeAPI.QueryAccountData for fresh data. A query_type of 10 touches only the first
        /// position set (list_all_position and positionDatas) and the ShowLoadingPosition
        /// indicator. Any other value purges both sets and uses the comb-position indicator and
        /// list. If groupID has no entry in dict_groupID_showAcc, the lookup throws
        /// KeyNotFoundException. That exception is logged, and nothing is purged or queried.
        /// </summary>
        private void GetPositionData(int query_type)
        {
            try
            {
                if (query_type == 10)
                {
                    // Enumerates a ToList snapshot so that Remove on the shared list cannot
                    // invalidate the loop. A row matches when its "BrokerID-Account" key is in the
                    // group's visible list.
                    foreach (PositionData positionData in Common.list_all_position.ToList())
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(positionData.BrokerID + "-" + positionData.Account))
                        {
                            Common.list_all_position.Remove(positionData);
                        }
                    }
                    // Rows flagged IsTopMost are kept even when their account matches. The lock is
                    // taken per row around the check and Remove, while the snapshot is taken
                    // outside it.
                    foreach (PositionData posData in Common.positionDatas.ToList())
                    {
                        lock (Common.positionDatas)
                        {
                            if (Common.dict_groupID_showAcc[groupID].Contains(posData.BrokerID + "-" + posData.Account) && posData.IsTopMost == false)
                            {
                                 Common.positionDatas.Remove(posData);
                            }
                        }
                    }
                    // Sent after the purge, so the position view refreshes from the list with this
                    // group's rows already removed.
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_RefreshPositionData");
                }
                else
                {
                    // Purges the same first set as the type-10 branch before moving on to the
                    // second set.
                    foreach (PositionData positionData in Common.list_all_position.ToList())
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(positionData.BrokerID + "-" + positionData.Account))
                        {
                            Common.list_all_position.Remove(positionData);
                        }
                    }
                    foreach (PositionData posData in Common.positionDatas.ToList())
                    {
                        lock (Common.positionDatas)
                        {
                            if (Common.dict_groupID_showAcc[groupID].Contains(posData.BrokerID + "-" + posData.Account) && posData.IsTopMost == false)
                            {
                                Common.positionDatas.Remove(posData);
                            }
                        }
                    }

                    // Repeats the purge on the second set, list_all_position2 and positionDatas2.
                    // As with the first set, IsTopMost rows are kept in positionDatas2.
                    foreach (PositionData positionData in Common.list_all_position2.ToList())
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(positionData.BrokerID + "-" + positionData.Account))
                        {
                            Common.list_all_position2.Remove(positionData);
                        }
                    }
                    foreach (PositionData posData in Common.positionDatas2.ToList())
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(posData.BrokerID + "-" + posData.Account) && posData.IsTopMost == false)
                        {
                            Common.positionDatas2.Remove(posData);
                        }
                    }
                    // Both views are told to refresh because both sets were purged above.
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_RefreshPositionData");
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_RefreshPositionData2");
                }

                bool loadDataCallResult = false;
                // Each visible account string is compared with every accountMap key. The inner
                // break stops at the first equal key, so each visible account is queried at most
                // once. A visible account with no matching key is skipped without any message. The
                // loading key is rebuilt from the ADIAccount's own BrokerID and Account, not taken
                // from the map key.
                foreach (string acc in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    foreach (string accountserver in Common.accountMap.Keys.ToList())
                    {
                        if (accountserver == acc)
                        {
                            ADIAccount account = Common.accountMap[accountserver];
                            string accForMsg = account.BrokerID + "-" + account.Account;

                            if (query_type == 10)
                            {
                                // The loading list works as a set: a key is added and logged only
                                // once. The show-loading message, however, is sent on every query.
                                if (!list_showLoading_position.Contains(accForMsg))
                                {
                                    list_showLoading_position.Add(accForMsg);
                                    Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "list_showLoading_position add acc="+ accForMsg);
                                }
                                Func.SendMessage(this, Define.MessageType.QuoteAPI, null, DispatcherPriority.Normal, "OrderManager_ShowLoadingPosition");
                            }
                            else
                            {
                                // Same handling as the type-10 branch, but for the comb-position
                                // loading list and indicator.
                                if (!list_showLoading_combPosition.Contains(accForMsg))
                                {
                                    list_showLoading_combPosition.Add(accForMsg);
                                    Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "list_showLoading_combPosition add acc=" + accForMsg);
                                }
                                Func.SendMessage(this, Define.MessageType.QuoteAPI, null, DispatcherPriority.Normal, "OrderManager_ShowLoadingCombPosition");
                            }

                            // Both per-account position log buffers are reset to empty before the
                            // query is issued, so they start fresh for this load.
                            dict_q_position_log_string[account.BrokerID + "-" + account.Account] = "";
                            dict_rt_position_log_string[account.BrokerID + "-" + account.Account] = "";

                            // Passes query_type straight through, so the same value that chose
                            // which sets to purge also selects the kind of data requested.
                            TradeAPI.QueryAccountData(query_type, account.BrokerID, account.Account);
                            loadDataCallResult = true;

                            Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "[GetPositionData] QueryAccountData BrokerID=" + account.BrokerID + " Account=" + account.Account + " Type=" + query_type);

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on Group.ToString(). A null Group throws here, and that exception is caught
        /// and logged by the outer handler. Group strings not listed are ignored. What MsgData must
        /// hold differs per case: a number as text, a group id, a comma list, or a
        /// List&lt;string&gt;. Each case below states what it expects.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                string group = Group.ToString();
                switch (group)
                {
                    case "TCoreAPI_OnSymbolLookupUpdate":
                        // Rewrites every report's ProductName from the symbol lookup. For symbols
                        // starting with "TC.S", the Product text followed by a space is removed.
                        // For example, a name "P Name" with Product "P" becomes "Name". Replace
                        // removes every occurrence, not just a leading one.
                        foreach (ReportData report in Common.list_all_report)
                        {
                            report.ProductName = TCoreAPI.Util.GetSymbolName(report.Symbol);
                            if (report.Symbol.StartsWith("TC.S"))
                            {
                                report.ProductName = report.ProductName.Replace(report.Product + " ", "");
                            }
                        }
                        break;

                    case "OrderManager_ListType":
                        // Rebuilds the report dictionary off the UI thread. A worker thread clears
                        // dict_reportData on the dispatcher and waits for that clear to finish. It
                        // then pushes every RPTExecutionReport in reportMap through
                        // SendMessageToUC2 at ContextIdle priority. Exceptions inside the
                        // dispatcher callback and inside the worker are each logged separately.
                        System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() => 
                        {
                            try
                            {
                                DispatcherOperation operation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                {
                                    try
                                    {
                                        Common.dict_reportData.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                // Blocks only this worker thread until the clear has run on the UI
                                // thread. Without the wait, re-sent reports could be queued ahead
                                // of the clear.
                                operation.Wait();
                                foreach (RPTExecutionReport report in Common.reportMap.Values)
                                {
                                    SendMessageToUC2(report, true, DispatcherPriority.ContextIdle, 0);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        // The worker runs in the multithreaded apartment and is started without
                        // being joined, so this case returns before any report is re-sent.
                        thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                        thread.Start();
                        break;

                    case "ReloadPositionData":
                        // MsgData must be integer text. Text that does not parse is ignored, and a
                        // null MsgData throws and is logged. The parsed value becomes
                        // GetPositionData's query_type, so "10" reloads only the first position
                        // set.
                        int query_typa = 0;
                        if (Int32.TryParse(MsgData.ToString(), out query_typa) == true)
                        {
                            GetPositionData(query_typa);
                        }
                        break;

                    case "ReloadMarginData":
                        GetMarginData();
                        break;
                    case "ReloadMarginData_Auto":
                        GetMarginData_Auto();
                        break;
                    case "ReloadReportData":
                        // A null MsgData becomes an empty group id rather than throwing.
                        string group_id = MsgData == null ? "" : MsgData.ToString();
                        GetReportData(group_id);
                        break;

                    case "ReloadClosedPositionData":
                        GetClosedPositionData();
                        break;

                    // Same clear-then-resend sequence as OrderManager_ListType, run on its own MTA
                    // worker thread.
                    case "OrderComponentReady":
                        System.Threading.Thread thread3 = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                        {
                            try
                            {
                                DispatcherOperation operation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                {
                                    try
                                    {
                                        Common.dict_reportData.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                operation.Wait();
                                foreach (RPTExecutionReport report in Common.reportMap.Values)
                                {
                                    SendMessageToUC2(report, true, DispatcherPriority.ContextIdle, 0);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        thread3.SetApartmentState(System.Threading.ApartmentState.MTA);
                        thread3.Start();
                        break;

                    case "OrderManager_ChangeAccountByGroupID":
                        // MsgData is logged as the text "null" when it is absent, so the log line
                        // itself cannot throw.
                        Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "[OnFrameworkMessageEx] Group=OrderManager_ChangeAccountByGroupID MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                        string broker_acc = "";
                        string group_ = "";
                        if (MsgData != null)
                        {
                            // MsgData is either "group,accounts" or just "accounts". The first
                            // comma field is the group, and the rest stays whole, so with
                            // "G,B1-A1,B2-A2" broker_acc becomes "B1-A1,B2-A2".
                            if (MsgData.ToString().IndexOf(",") >= 0)
                            {
                                string[] arydata = MsgData.ToString().Split(new char[] { ',' }, 2);
                                group_ = arydata[0];
                                broker_acc = arydata[1];
                            }
                            else
                            {
                                broker_acc = MsgData.ToString();
                            }
                        }
                        // Clears the IsFilter flag on every position row and empties the symbol
                        // filter list before the account change. A null MsgData still reaches
                        // ChangeAccount with two empty strings, which empties this control's
                        // visible list.
                        foreach (PositionData rd in Common.positionDatas)
                        {
                            rd.IsFilter = false;
                        }
                        Common.list_filter_position_symbol.Clear();
                        ChangeAccount(broker_acc, group_);
                        break;

                    // Unlike the by-group case, filters are left untouched, and a null MsgData
                    // skips ChangeAccount entirely. The group passed is always empty, so
                    // ChangeAccount works on this control's own groupID.
                    case "OrderManager_ChangeAccount":
                        Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "[OnFrameworkMessageEx] Group=OrderManager_ChangeAccount MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                        string broker_acc2 = "";
                        string group_2 = "";
                        if (MsgData != null)
                        {
                            broker_acc2 = MsgData.ToString();
                            ChangeAccount(broker_acc2, group_2);
                        }
                        break;
                    case "OrderManager_ChangeAccountMVO":
                        try
                        {
                            // MsgData must be a List<string> with at least three entries. Entry 0
                            // is the key in m_dict_AccMVO, entry 1 is the value as decimal text,
                            // and entry 2 is the "BrokerID-Account" key used to find margin rows.
                            // A wrong type or a short list throws, and the exception is caught and
                            // logged here. Text that does not parse stores 0.
                            List<string> datas2 = (List<string>)MsgData;
                            string acc2 = datas2[0];
                            string mvo2 = datas2[1];
                            string brokerAcc2 = datas2[2];
                            decimal mvo_val2 = 0;
                            decimal.TryParse(mvo2, out mvo_val2);
                            Common.m_dict_AccMVO[acc2] = mvo_val2;
                            // Counts the margin rows belonging to the account to decide how the
                            // value is applied.
                            int acc_cnt2 = 0;
                            foreach (MarginData marginData in Common.list_all_margin)
                            {
                                if (marginData.BrokerID + "-" + marginData.Account == brokerAcc2)
                                {
                                    acc_cnt2++;
                                }
                            }
                            // With more than one row, only the rows whose CurrencyToClient equals
                            // BaseCurrencyString receive the value. For example, rows (A, base)
                            // and (A, other) give a count of 2, so only the base row changes. With
                            // a single row, that row receives the value whatever its currency.
                            // With no rows, only the dictionary is updated.
                            if (acc_cnt2 > 1)
                            {
                                foreach (MarginData marginData in Common.list_all_margin)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == brokerAcc2)
                                    {
                                        if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                                        {
                                            marginData.MVO = mvo_val2;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData marginData in Common.list_all_margin)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == brokerAcc2)
                                    {
                                        marginData.MVO = mvo_val2;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case "OrderManager_CalcSumMarketValue":
                        StartTimer_CalcSumMarketValue();
                        break;
                    case "OrderManager_CalcNetMarketValue":
                        StartTimer_CalcNetMarketValue();
                        break;
                    case "OrderManager_CalcPositionLeverageRatio":
                        StartTimer_CalcPositionLeverageRatio();
                        break;
                    case "OrderManager_ChangeAccountMVS":
                        try
                        {
                            // Mirrors the MVO case for MVS. It stores into m_dict_AccMVS and
                            // applies the same row-count rule, base-currency rows only when the
                            // account has more than one margin row, to MarginData.MVS.
                            List<string> datas3 = (List<string>)MsgData;
                            string acc3 = datas3[0];
                            string mvs3 = datas3[1];
                            string brokerAcc3 = datas3[2];
                            decimal mvs_val3 = 0;
                            decimal.TryParse(mvs3, out mvs_val3);
                            Common.m_dict_AccMVS[acc3] = mvs_val3;
                            int acc_cnt3 = 0;
                            foreach (MarginData marginData in Common.list_all_margin)
                            {
                                if (marginData.BrokerID + "-" + marginData.Account == brokerAcc3)
                                {
                                    acc_cnt3++;
                                }
                            }
                            if (acc_cnt3 > 1)
                            {
                                foreach (MarginData marginData in Common.list_all_margin)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == brokerAcc3)
                                    {
                                        if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                                        {
                                            marginData.MVS = mvs_val3;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData marginData in Common.list_all_margin)
                                {
                                    if (marginData.BrokerID + "-" + marginData.Account == brokerAcc3)
                                    {
                                        marginData.MVS = mvs_val3;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;

                    case "OrderManager_IsDecimalChange":
                        // The setting is stored as MsgData's string form. A null MsgData throws
                        // before any row is notified. Every collection holding bound rows is then
                        // walked under its own lock, and each row is re-notified, followed by the
                        // two summary objects, which are not locked.
                        Common.isDecimal = MsgData.ToString();
                        lock (Common.positionDatas)
                        {
                            for (int i = 0; i < Common.positionDatas.Count; i++)
                            {
                                Common.positionDatas[i].NotifyAll();
                            }
                        }
                        lock (Common.positionDatas2)
                        {
                            for (int i = 0; i < Common.positionDatas2.Count; i++)
                            {
                                Common.positionDatas2[i].NotifyAll();
                            }
                        }
                        lock (Common.closedPositionSummary)
                        {
                            for (int i = 0; i < Common.closedPositionSummary.Count; i++)
                            {
                                Common.closedPositionSummary[i].NotifyAll();
                            }
                        }

                        lock (Common.closedPositionDatas)
                        {
                            for (int i = 0; i < Common.closedPositionDatas.Count; i++)
                            {
                                Common.closedPositionDatas[i].NotifyAll();
                            }
                        }
                        lock (Common.dict_marginData)
                        {
                            foreach (KeyValuePair<string, MarginData> pair in Common.dict_marginData)
                            {
                                pair.Value.NotifyAll();
                            }
                        }
                        Common.SummarginData.NotifyAll();
                        Common.SumPositionData.NotifyAll();
                        break;
                    case "OrderManager_ShowDigitLength_Changed":
                        // Convert.ToInt32 throws on non-numeric text. In that case ShowDigitLength
                        // keeps its old value, and the exception is logged. Only the average price
                        // of the two open-position sets is re-notified.
                        Common.ShowDigitLength = Convert.ToInt32(MsgData.ToString());
                        lock (Common.positionDatas)
                        {
                            for (int i = 0; i < Common.positionDatas.Count; i++)
                            {
                                Common.positionDatas[i].NotifyAvgPrice();
                            }
                        }
                        lock (Common.positionDatas2)
                        {
                            for (int i = 0; i < Common.positionDatas2.Count; i++)
                            {
                                Common.positionDatas2[i].NotifyAvgPrice();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Creates the timer on first use only, so the Tick handler is attached once and repeated
        /// messages never stack handlers. The Tick handler runs the calculation and then stops the
        /// timer, so each Start produces one calculation two seconds later, on the UI dispatcher at
        /// Render priority.
        /// </summary>
        private void StartTimer_CalcNetMarketValue()
        {
            if (timer_CalcNetMarketValue == null)
            {
                timer_CalcNetMarketValue = new DispatcherTimer(DispatcherPriority.Render);
                timer_CalcNetMarketValue.Interval = TimeSpan.FromSeconds(2);
                timer_CalcNetMarketValue.Tick += (sender, args) =>       //時間跳動至指定時間後執行的Delegate
                {
                    CalcNetMarketValue();
                    timer_CalcNetMarketValue.Stop();
                };
            }
            timer_CalcNetMarketValue.Start();
        }
        /// <summary>
        /// Only margin rows in the base currency recompute their net market value. The list is
        /// snapshotted with ToList before it is walked.
        /// </summary>
        private void CalcNetMarketValue()
        {
            foreach (MarginData marginData in Common.list_all_margin.ToList())
            {
                if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                {
                    marginData.CalcNetMarketValue();
                }
            }
        }
        /// <summary>
        /// Same lazy one-shot timer pattern as the net market value timer, with its own field and
        /// its own calculation.
        /// </summary>
        private void StartTimer_CalcSumMarketValue()
        {
            if (timer_CalcSumMarketValue == null)
            {
                timer_CalcSumMarketValue = new DispatcherTimer(DispatcherPriority.Render);
                timer_CalcSumMarketValue.Interval = TimeSpan.FromSeconds(2);
                timer_CalcSumMarketValue.Tick += (sender, args) =>       //時間跳動至指定時間後執行的Delegate
                {
                    CalcSumMarketValue();
                    timer_CalcSumMarketValue.Stop();
                };
            }
            timer_CalcSumMarketValue.Start();
        }
        /// <summary>
        /// Limited to base-currency margin rows, like the net market value calculation.
        /// </summary>
        private void CalcSumMarketValue()
        {
            foreach (MarginData marginData in Common.list_all_margin.ToList())
            {
                if (marginData.CurrencyToClient == Common.BaseCurrencyString)
                {
                    marginData.CalcSumMarketValue();
                }
            }
        }
        /// <summary>
        /// Same lazy one-shot two-second timer pattern, driving the leverage recalculation.
        /// </summary>
        private void StartTimer_CalcPositionLeverageRatio()
        {
            if (timer_CalcPositionLeverageRatio == null)
            {
                timer_CalcPositionLeverageRatio = new DispatcherTimer(DispatcherPriority.Render);
                timer_CalcPositionLeverageRatio.Interval = TimeSpan.FromSeconds(2);
                timer_CalcPositionLeverageRatio.Tick += (sender, args) =>       //時間跳動至指定時間後執行的Delegate
                {
                    CalcPositionLeverageRatio();
                    timer_CalcPositionLeverageRatio.Stop();
                };
            }
            timer_CalcPositionLeverageRatio.Start();
        }
        /// <summary>
        /// Unlike the margin calculations, every row in list_all_position recomputes, with no
        /// currency or group filter. The second position set is not included.
        /// </summary>
        private void CalcPositionLeverageRatio()
        {
            foreach (PositionData positionData in Common.list_all_position.ToList())
            {
                positionData.CalcPositionLeverageRatio();
            }
        }
        /// <summary>
        /// Replaces the visible account list of a group. broker_acc is a comma list of
        /// account-group names and/or "Broker-Account" keys. The target group is group_id when it
        /// is non-empty, otherwise this control's groupID. Toggle buttons are checked first, then
        /// the list is reset, expanded and filled. Finally, reload and refresh messages are
        /// broadcast.
        /// </summary>
        private void ChangeAccount(string broker_acc, string group_id)
        {
            Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "[ChangeAccount] broker_acc=" + broker_acc + " group_id=" + group_id);
            try
            {
                // Cleared up front, so it stays empty unless a group name in broker_acc matches
                // below.
                selectedGroupBrokerAccount = "";
                foreach (ToggleButton button in wrapPanel.Children)
                {
                    // A button is checked when its Tag text appears anywhere in broker_acc, found
                    // by a plain substring search. A null Tag throws, and the exception is logged
                    // with no later step run.
                    button.IsChecked = broker_acc.Contains(button.Tag.ToString());
                }
                foreach (ToggleButton button in wrapPanel_Group.Children)
                {
                    button.IsChecked = broker_acc.Contains(button.Tag.ToString());
                }
                if (group_id != "")
                {
                    if (Common.dict_groupID_showAcc.ContainsKey(group_id))
                    {
                        // An existing list is cleared in place rather than replaced, so anything
                        // holding a reference to it sees the new contents.
                        Common.dict_groupID_showAcc[group_id].Clear();
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        // For a new group id, a list stored under the empty key is moved to the
                        // new key, keeping the same list object and its current entries. Otherwise
                        // a new empty list is created.
                        if (Common.dict_groupID_showAcc.ContainsKey(""))
                        {
                            Common.dict_groupID_showAcc[group_id] = Common.dict_groupID_showAcc[""];
                            Common.dict_groupID_showAcc.Remove("");
                        }
                        else
                        {
                            List<string> list = new List<string>();
                            Common.dict_groupID_showAcc[group_id] = list;
                        }
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc.ContainsKey(groupID))
                    {
                        Common.dict_groupID_showAcc[groupID].Clear();
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        List<string> list = new List<string>();
                        Common.dict_groupID_showAcc[groupID] = list;
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }

                // Expands broker_acc. Each item that is a key in accountGroupDetail is replaced by
                // that group's members, whose "broker:account" form is turned into
                // "broker-account", and members without a colon are dropped. Other items are kept
                // as given. For example, "G1,B2-A2" with G1 holding ["B1:A1"] yields
                // ["B1-A1","B2-A2"]. selectedGroupBrokerAccount ends up as the last matched group
                // name.
                if (broker_acc != "")
                {
                    List<string> group_acc_list = new List<string>();
                    foreach (string group_acc in broker_acc.Split(','))
                    {
                        if (Common.accountGroupDetail.ContainsKey(group_acc))
                        {
                            selectedGroupBrokerAccount = group_acc;
                            List<string> acc_list = Common.accountGroupDetail[group_acc];
                            foreach (string acc in acc_list)
                            {
                                string[] ba = acc.Split(':');
                                if (ba.Length > 1)
                                {
                                    string broker = ba[0];
                                    string account = ba[1];

                                    group_acc_list.Add(broker + "-" + account);
                                }
                            }
                        }
                        else
                        {
                            group_acc_list.Add(group_acc);
                        }
                    }
                    // Adds each expanded account only once, and sends a tooltip update for each
                    // new addition. An account listed both directly and through a group therefore
                    // appears once.
                    foreach (string acc in group_acc_list)
                    {
                        if (group_id != "")
                        {
                            if (!Common.dict_groupID_showAcc[group_id].Contains(acc))
                            {
                                Common.dict_groupID_showAcc[group_id].Add(acc);
                                Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        else
                        {
                            if (!Common.dict_groupID_showAcc[groupID].Contains(acc))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(acc);
                                Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                    }
                    // These reload-complete messages and the re-shown loading indicators are sent
                    // only when broker_acc is non-empty. With an empty broker_acc, the visible
                    // list is simply left cleared.
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_MarginReloadOK");
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_PositionReloadOK");
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_CombPositionReloadOK");
                    Logger.Debug(this, "4 send OrderManager_ReportLoadOK");
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ReportLoadOK");
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ClosedPositionReloadOK");

                    // Any loading list that still holds accounts gets its indicator shown again.
                    if (list_showLoading_margin.Count > 0)
                    {
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ShowLoadingMargin");
                    }
                    if (list_showLoading_report.Count > 0)
                    {
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ShowLoadingReport");
                    }
                    if (list_showLoading_position.Count > 0)
                    {
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ShowLoadingPosition");
                    }
                    if (list_showLoading_combPosition.Count > 0)
                    {
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ShowLoadingCombPosition");
                    }
                    if (list_showLoading_closedPosition.Count > 0)
                    {
                        Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_ShowLoadingClosedPosition");
                    }
                }
                // The refresh message carries the same group id that was edited above, and the log
                // shows that group's resulting list.
                if (group_id != "")
                {
                    Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "[OnFrameworkMessageEx] dict_groupID_showAcc contains " + String.Join(",", Common.dict_groupID_showAcc[group_id].ToArray()));
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, group_id, "OrderManager_RefreshData");
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.BUSSINESS, this, "[OnFrameworkMessageEx] dict_groupID_showAcc contains " + String.Join(",", Common.dict_groupID_showAcc[groupID].ToArray()));
                    Func.SendMessage(this, Define.MessageType.QuoteAPI, groupID, "OrderManager_RefreshData");
                }

                // Sent on every successful call, whether or not any accounts were added.
                Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_UpdatePosition");
                Func.SendMessage(this, Define.MessageType.QuoteAPI, null, "OrderManager_MarginDataSumChange");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.UIERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Starts a background thread that builds ten ReportData objects for one fixed symbol and
        /// hands each to SendMessageToUC2_test at ContextIdle priority. Indexes 0 to 4 use one
        /// order state, index 5 another state with an error code, index 6 a third, and indexes 7 to
        /// 9 a fourth with CumQty 10 and LeaveQty 0 against an OrderQty of 10. The topic publish
        /// below runs on the calling thread without waiting for the worker.
        /// </summary>
        private void Test_btn_Click(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                for (int i = 0; i < 10; i++)
                {
                    string symbol = "TC.O.SSE.510050.202011.P.3";
                    string statusText = "";
                    int orderState = 0;
                    int dsQty = 10;
                    int orderQty = 10;
                    int leaveQty = 10;
                    int cumQty = 0;
                    string errorCode = "";

                    // Each iteration starts from the same defaults declared above, so only the
                    // fields set in these branches differ between reports.
                    if (i <= 4)
                    {
                        orderState = 11;
                        statusText = "11: 委託處理中";
                    }
                    else if (i == 5)
                    {
                        orderState = 15;
                        statusText = "15: 等待中";
                        errorCode = "129";
                    }
                    else if (i == 6)
                    {
                        orderState = 0;
                        statusText = "0: 委託成功";
                    }
                    else
                    {
                        orderState = 3;
                        statusText = "3: 全部成交";
                        cumQty = 10;
                        leaveQty = 0;
                    }

                    ReportData report = new ReportData(
                                           "20201102",//TradeDate
                                           "13:05:28",//OrderTime
                                           "simcloudUAT2",//BrokerID
                                           "1999_2-0000276",//BrokerAccount
                                           "1132506893P",//OrderSerialNo
                                           TCoreAPI.Util.GetProductShowName(symbol),//ProductName
                                           "1",//Qty
                                           4,//OrderPrice
                                           statusText,//OrderStatusText
                                           orderQty,//OrderQty
                                           cumQty,//CumQty
                                           "-",//AvgPrice
                                           "-",//OrderNo
                                           "-",//LrcAction
                                           orderState.ToString(),//OrderState
                                           "",//PositionEffect
                                           "",//CoveredOrUncovered
                                           1,//BuySell
                                           2,//MarketOrderType
                                           "",//MarketOrderTime
                                           "",//Errormsg
                                           "",//InternalErrorCode
                                           orderState,//OrderStatus
                                           leaveQty,//LeaveQty
                                           "3",//ErrorCode
                                           "P",//CallOrPut
                                           symbol,//Symbol
                                           "",//ContractExpMonth
                                           "",//StrikePrice
                                           "",//UnderlyingCategory
                                           0,//UnderlyingSymbol
                                           dsQty,//DSQty
                                           0,//MatchedFilledQty
                                           0,//OffsetFilledQty
                                           "",//CustomerType
                                           "",//PositionNo
                                           "0",//TimeInForce
                                           "",//ContractNo
                                           "",//UserID
                                           "",//ViewOrderTypeForGray
                                           0,//TotalMatchedFilledQty
                                           0,//OrderRow
                                           ""//MarketsNo
                        );
                    // Side is set after construction because it is not among the constructor
                    // arguments.
                    report.Side = 1;
                    SendMessageToUC2_test(report, true, DispatcherPriority.ContextIdle, 0);
                }
            }));
            thread.Start();
            object topicData = "";
            TradeAPI.TopicPublish("App_ShowRollingPositionWindow", 0, "", ref topicData);
        }
        private void Test_btn2_Click(object sender, RoutedEventArgs e)
        {
            // Unsubscribes one fixed symbol through UserControl4's shared quote API handle.
            TCoreAPI.Quote.UnSubSymbol(UserControl4.QuoteAPI, 1, "TC.F.CFFEX.IF.201909");
        }

        private void checkBox_showAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Stores "0" when the box is checked and "1" otherwise, under the OrderManager
            // section, key ShowAllButton, in the user_setting file, as UTF-8. The setting is
            // written before every UserControl2 in Common.list_uc2 and the UserControl4 instance
            // re-apply their button visibility.
            TCoreAPI.Util.WriteString("OrderManager", "ShowAllButton", checkBox_showAllButton.IsChecked == true ? "0" : "1", user_setting, "utf-8");
            foreach (UserControl2 uc2 in Common.list_uc2)
            {
                uc2.SetAllMarketAllChaseVisibility();
            }
            UserControl4.self.SetAllCloseVisibility();
        }
    }
}
