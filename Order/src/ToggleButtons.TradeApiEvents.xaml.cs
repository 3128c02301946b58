    /*
     * Handles callbacks from the static trade API wrapper and feeds their results to the rest of
     * the order manager. Query results arrive through two callbacks, are turned into a string or
     * null, and are passed to HandleGeneralQueryMessage. Setting topics update shared values in
     * Common and make position, closed-position and margin objects re-raise their notifications.
     * Account updates are filtered by data type and readiness, logged only when their item count
     * changes, and queued for background workers that are created on first use and resumed
     * afterwards. Lock reports are read row by row with their times moved from UTC to local, then
     * swapped into Common.lockReportDatas on the Dispatcher; the main grid's splitter row sizes
     * are saved and restored as a ratio.
     */
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using TCoreAPI;
    using I4Framework;
    using NewOrderBox;

    namespace Order
    {
        public partial class ToggleButtons : UserControl
        {
            /// <summary>
            /// Static, so every ToggleButtons instance shares this one wrapper;
            /// HandelLockUnLockData reads account rows through it with GetAccountData.
            /// </summary>
            public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();

            #region Trade API Handler

            /// <summary>
            /// Receives the result of a named query and forwards it unchanged in index to
            /// HandleGeneralQueryMessage. Only the sixteen names in the switch are forwarded; any
            /// other name is logged at debug level and then dropped, so a new query type needs its
            /// own case here.
            /// </summary>
            private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
            {
                try
                {
                    // Logged before the switch, so names that match no case still leave a trace of
                    // having arrived.
                    Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnGeneralQueryReturn] strQueryName=" + strQueryName);
                    // Every case does the same thing: a null result stays null and anything else
                    // becomes its ToString() text. The cases differ only in which names they
                    // accept.
                    switch (strQueryName)
                    {
                        case "QueryRiskToday":
                            {
                                // A missing result is passed on as null rather than as an empty
                                // string, so HandleGeneralQueryMessage receives exactly what the
                                // API sent, in text form.
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryRiskHistory":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryHistoryOrder":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryHistoryFilled":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryStatement":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryDeliver":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryHoldLimit":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        // COVER_QTY and COVER_QTY_UPDATE take the same path; COVER_QTY_UPDATE can
                        // also arrive through TradeAPI_OnSetTopic under the GENERAL.QUERY.RETURN
                        // topic.
                        case "COVER_QTY":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "COVER_QTY_UPDATE":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "ExecEtfOptExercise":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "ExeAgreement":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryDerivativesMsg":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "QueryRiskPosition":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "CheckTradeCost":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        // ReQueryOrder is also accepted by TradeAPI_OnSetTopic, so either callback
                        // can drive the same handler.
                        case "ReQueryOrder":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }

                        case "ReQueryLock":
                            {
                                string string_varQueryResult = null;
                                if (varQueryResult != null)
                                {
                                    string_varQueryResult = varQueryResult.ToString();
                                }
                                HandleGeneralQueryMessage(lIndex, strQueryName, string_varQueryResult);
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the conversion or from HandleGeneralQueryMessage are logged
                    // here and do not propagate back into the API's event call.
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Dispatches on strTopic. For GENERAL.QUERY.RETURN, strParam is the query name, lParam
            /// the index and pvParam the result. For the App_ settings topics, strParam carries the
            /// new setting value and the other arguments are not read.
            /// </summary>
            private void TradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
            {
                try
                {
                    switch (strTopic)
                    {
                        case "GENERAL.QUERY.RETURN":
                            // Only nine query names are accepted here, a subset of those in
                            // TradeAPI_OnGeneralQueryReturn; any other name under this topic is
                            // ignored without logging.
                            switch (strParam)
                            {
                                case "ReQueryOrder":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        // Unlike the other callback, this log line includes the
                                        // converted payload as well as the topic and name.
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "COVER_QTY_UPDATE":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "QueryRiskToday":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "QueryRiskHistory":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "QueryHistoryOrder":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "QueryHistoryFilled":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "QueryStatement":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "QueryDeliver":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;

                                case "ExecEtfOptExercise":
                                    {
                                        string string_pvParam = null;
                                        if (pvParam != null)
                                        {
                                            string_pvParam = pvParam.ToString();
                                        }
                                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnSetTopic] " + strTopic + " " + strParam + " " + string_pvParam);
                                        HandleGeneralQueryMessage(lParam, strParam, string_pvParam);
                                    }
                                    break;
                            }
                            break;

                        case "App_AvgPriceShowDigitLength":
                            // The digit count arrives as text in strParam.
                            string showDigitLengthString = strParam;
                            try
                            {
                                // A numeric string such as "3" sets 3. A null string converts to
                                // 0. Text that is not an integer, such as "abc", throws, and the
                                // catch below falls back to 1.
                                Common.ShowDigitLength = Convert.ToInt32(showDigitLengthString);
                            }
                            catch (Exception ex)
                            {
                                // The fallback is set before logging, so ShowDigitLength always
                                // holds a usable value after this block.
                                Common.ShowDigitLength = 1;
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            // Once the digit setting changes, each position re-raises its
                            // average-price notification so bound views reformat. Each list is
                            // locked while it is walked, so other code that locks the same list
                            // cannot change its count mid-loop.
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

                        case "App_MarginIsInteger":
                            try
                            {
                                string marginIsInteger = strParam;
                                // Stored as the raw string without parsing; whoever reads
                                // Common.isDecimal decides how to interpret it.
                                Common.isDecimal = marginIsInteger;
                                // Every margin-dependent object is refreshed: both position lists,
                                // the closed-position summaries, the closed positions, each margin
                                // entry and the two summary objects. A failure partway stops the
                                // remaining refreshes and goes to the catch below.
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

                                // The dictionary stays locked for the whole foreach; a change made
                                // to it during enumeration by code that ignores this lock would
                                // make the enumerator throw.
                                lock (Common.dict_marginData)
                                {
                                    foreach (KeyValuePair<string, MarginData> kvp in Common.dict_marginData)
                                    {
                                        kvp.Value.NotifyAll();
                                    }
                                }

                                // The two summary objects are notified without a lock, after all
                                // the collections.
                                Common.SummarginData.NotifyAll();
                                Common.SumPositionData.NotifyAll();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;

                        case "App_ShortDollarGreeks":
                            try
                            {
                                // Only positionDatas and the position summary are refreshed for
                                // this setting; positionDatas2 and the margin objects are left as
                                // they are.
                                Common.ShortDollarGreeks = strParam;
                                lock (Common.positionDatas)
                                {
                                    for (int i = 0; i < Common.positionDatas.Count; i++)
                                    {
                                        Common.positionDatas[i].NotifyAll();
                                    }
                                }
                                Common.SumPositionData.NotifyAll();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-topic try blocks, such as a failure in the
                    // GENERAL.QUERY.RETURN branch or in the digit-length refresh loops.
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Saves the row sizes as soon as the user finishes dragging, so the ratio is stored on
            /// every drag rather than only on exit.
            /// </summary>
            private void splitter_DragCompleted(object sender, DragCompletedEventArgs e)
            {
                SaveGridRowSize();
            }

            /// <summary>
            /// Stores the rendered heights of grid rows 1 and 2 as "h1,h2". For example, rows of
            /// 300 and 150 pixels save "300,150". RestoreGridRowSize reads them back as star sizes,
            /// so the 2:1 proportion is kept even if the window size changes.
            /// </summary>
            private void SaveGridRowSize()
            {
                try
                {
                    // The grid is looked up by name on the main page; if it is not found, nothing
                    // is saved and the earlier value stays.
                    Grid thisGrid = I4Framework.Prop.MainPage.FindName("OM_MainGrid") as Grid;
                    if (thisGrid != null)
                    {
                        // Row indexes 1 and 2 are read, so the grid must have at least three rows;
                        // with fewer, the indexer throws and the catch logs it.
                        double height1 = thisGrid.RowDefinitions[1].ActualHeight;
                        double height3 = thisGrid.RowDefinitions[2].ActualHeight;
                        I4Framework.Func.SetAppCommonProperty("OrderManager_RowHeightRatio", height1 + "," + height3);
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            private void RestoreGridRowSize()
            {
                try
                {
                    // The default "1,1" gives the two rows equal shares when nothing has been
                    // saved yet.
                    string rowHeight = Func.GetAppCommonProperty("OrderManager_RowHeightRatio", "1,1").ToString();
                    // A saved value without a comma leaves tmp with one element, so tmp[1] throws,
                    // the catch logs it, and the rows keep their current heights because neither
                    // height has been assigned yet.
                    string[] tmp = rowHeight.Split(',');
                    Grid thisGrid = I4Framework.Prop.MainPage.FindName("OM_MainGrid") as Grid;
                    if (thisGrid != null)
                    {
                        double height1 = 1;
                        double height3 = 1;
                        // TryParse writes 0 on failure, replacing the initial 1. For example,
                        // "abc,2" restores as 0* and 2*, giving all the shared space to row 2.
                        double.TryParse(tmp[0], out height1);
                        double.TryParse(tmp[1], out height3);

                        // Star units make the saved pixel heights act as proportions: 300* and
                        // 150* split the available space 2:1.
                        thisGrid.RowDefinitions[1].Height = new GridLength(height1, GridUnitType.Star);
                        thisGrid.RowDefinitions[2].Height = new GridLength(height3, GridUnitType.Star);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            private void SendTotalPLToMargin(string broker_acc)
            {
                try
                {
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            private void TradeAPI_OnInstrumentInfoUpdate()
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnInstrumentInfoUpdate]");
                    foreach (PositionData pd in Common.list_all_position.ToList())
                    {
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Writes a debug line only when the item count for a given data type and account
            /// changes. For example, with dataType 7 and AccMask "B1-A9", counts 10, 10, 12 log on
            /// the first and third calls only.
            /// </summary>
            private void LogOnAccountUpdate(int dataType, string AccMask, int itemCount)
            {
                // A count of -100 is neither logged nor recorded, so it does not replace the last
                // stored count for that key.
                if (itemCount == -100)
                    return;

                int dictItemCount;
                // The key is dataType and AccMask joined by a comma, such as "7,B1-A9"; a
                // first-seen key is stored and logged in the else branch.
                if (dict_log.TryGetValue(dataType + "," + AccMask, out dictItemCount))
                {
                    if (dictItemCount != itemCount)
                    {
                        dict_log[dataType + "," + AccMask] = itemCount;
                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnAccountUpdate] dataType=" + dataType + " AccMask=" + AccMask + " itemCount=" + itemCount);
                    }
                }
                else
                {
                    dict_log[dataType + "," + AccMask] = itemCount;
                    Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnAccountUpdate] dataType=" + dataType + " AccMask=" + AccMask + " itemCount=" + itemCount);
                }
            }

            /// <summary>
            /// Routes account-update notifications. The data types listed in the first branch go to
            /// the account-update queue, type 7 goes to the real-time position queue, and every
            /// other type is ignored.
            /// </summary>
            private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
            {
                // Type 11 is logged through TCoreAPI.Logger on every call, before the readiness
                // gate and before change-only logging.
                if (dataType == 11  ) { TCoreAPI.Logger.Debug(this,"[TradeAPI_OnAccountUpdate] dataType=11 itemCount="+AccMask +" itemCount="+itemCount); }
                try
                {
                    if (   dataType == 31//initial lock status
                        || dataType == 1//order
                        || dataType == 9//lock result/LOCKCLOS_STATUS_LOCK
                        || dataType == 21//LOCK_INFO
                        || dataType == 12//order input
                        || dataType == 2//fill
                        || dataType == 15 
                        || dataType == 32 //settle
                        || dataType == 10//position
                        || dataType == 8//TCTradeAPI is ready
                        || dataType == 11 //SummaryUpdated (financials ex. Net liquidation / Buying power...   
                        )
                    {
                        // Readiness gate: once the ready flag is set, further type 8 events are
                        // dropped. Before that, type 11 events are dropped, so summary updates are
                        // queued only after readiness.
                        if (Common.TCTradeAPI_is_ready)
                        {
                            if (dataType == 8)
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (dataType == 11)
                            {
                                return;
                            }
                        }

                        // Only events that pass the gate reach the change-only log and the queue.
                        LogOnAccountUpdate(dataType, AccMask, itemCount);

                        // The three callback arguments are copied into a struct so the worker can
                        // process them after this callback returns.
                        OnAccountUpdateStruct _OnAccountUpdateStruct = new OnAccountUpdateStruct();
                        _OnAccountUpdateStruct.dataType = dataType;
                        _OnAccountUpdateStruct.AccMask = AccMask;
                        _OnAccountUpdateStruct.itemCount = itemCount;

                        // The item is queued before the worker is created or resumed, so it is
                        // already waiting when the worker runs. The worker is created and started
                        // on the first event and only resumed on later ones.
                        onAccountUpdateQueue.Enqueue(_OnAccountUpdateStruct);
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
                    else if (dataType == 7)
                    {
                        LogOnAccountUpdate(dataType, AccMask, itemCount);

                        try
                        {
                            // The latest count is recorded for every type 7 event, including one
                            // with an empty AccMask.
                            dict_position_accMask_itemCount[AccMask] = itemCount;

                            // This message is sent for every type 7 event, before the
                            // empty-account check.
                            Func.SendMessage(this, Define.MessageType.OrderManager, 0, "OrderManager_ShowPositionCOMErrorMsg");
                            // An empty account stops here after recording the count, so nothing is
                            // queued and the position worker is not woken.
                            if (AccMask == "")
                            {
                                return;
                            }
                            try
                            {
                                // An account that is already waiting is not queued twice, and in
                                // that case the worker is not resumed either. The Contains check
                                // and the Enqueue are separate steps.
                                if (!realTimePositionQueue.Contains(AccMask))
                                {
                                    realTimePositionQueue.Enqueue(AccMask);
                                    if (worker_position == null)
                                    {
                                        worker_position = new Worker_Position();
                                        worker_position.Start();
                                    }
                                    else
                                    {
                                        worker_position.Resume();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }


            /// <summary>
            /// Takes its arguments in a ThreadPoolObject passed as object state; any other object
            /// fails the cast and is logged by the outer catch. Reads rows 0 to itemCount-1 for the
            /// account, builds LockReportData entries with localized times, then on the Dispatcher
            /// replaces that account's earlier rows with the new list.
            /// </summary>
            private void HandelLockUnLockData(object state)
            {
                try
                {
                    ThreadPoolObject tpo = (ThreadPoolObject)state;
                    int dataType = tpo.dataType;
                    int itemCount = tpo.itemCount;
                    string AccMask = tpo.AccMask;
                    List<LockReportData> list_data = new List<LockReportData>();
                    List<string> processOrder_list = new List<string>();

                    // With itemCount 0 or less, no rows are read, but the Dispatcher step still
                    // runs with an empty list.
                    for (int i = 0; i < itemCount; i++)
                    {
                        try
                        {
                            // A new COM object is created from a class id for every row, and
                            // GetAccountData then fills it.
                            TCTradeWrapperAPILib.ADIExerciseStatus exercise = (TCTradeWrapperAPILib.ADIExerciseStatus)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("8823D1F7-95BF-47C2-B576-F3C9AB38F610")));
                            if (exercise == null)
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, this, "new ADIExerciseStatus failed, exercise is null");

                                continue;
                            }

                            // Only a return value of 1 counts as success; any other value logs the
                            // code and skips the row, so list_data can end up shorter than
                            // itemCount.
                            int ret_getdata = TradeAPI.GetAccountData(dataType, i, AccMask, exercise);
                            if (ret_getdata != 1)
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, this, "GetAccountData ret=" + ret_getdata + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);

                                continue;
                            }
                            if (exercise == null)
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, this, "GetAccountData ADIExerciseStatus failed, exercise is null AccMask=" + AccMask);

                                continue;
                            }
                            // Fields are read by name from the filled object as strings, and the
                            // raw values are logged together below.
                            string s_LoginID = exercise.GetItemData("LoginID");
                            string s_UserName = exercise.GetItemData("UserName");
                            string s_BrokerID = exercise.GetItemData("BrokerID");
                            string s_BrokerName = exercise.GetItemData("BrokerName");
                            string s_Account = exercise.GetItemData("Account");
                            string s_AccountName = exercise.GetItemData("AccountName");
                            string s_Symbol = exercise.GetItemData("Symbol");
                            string s_Volume = exercise.GetItemData("Volume");

                            string s_OrderID = exercise.GetItemData("OrderID");
                            string s_ActionType = exercise.GetItemData("ActionType");
                            string s_ExchangeID = exercise.GetItemData("ExchangeID");
                            string s_ExchangeInstID = exercise.GetItemData("ExchangeInstID");
                            string s_InsertDate = exercise.GetItemData("InsertDate");
                            string s_InsertTime = exercise.GetItemData("InsertTime");
                            string s_UpdateTime = exercise.GetItemData("UpdateTime");
                            string s_ExecResult = exercise.GetItemData("ExecResult");
                            string s_StatusMsg = exercise.GetItemData("StatusMsg");
                            string s_LockStatus = exercise.GetItemData("LockStatus");

                            Func.SystemLogger(Define.LogStatus.Debug, this, String.Format("LoginID={0} UserName={1} BrokerID={2} BrokerName={3} Account={4} AccountName={5} Symbol={6} Volume={7} OrderID={8} ActionType={9} ExchangeID={10} ExchangeInstID={11} insert_date={12} insert_time={13} update_time={14} ExecResult={15} StatusMsg={16} LockStatus={17}",
                                s_LoginID,
                                s_UserName,
                                s_BrokerID,
                                s_BrokerName,
                                s_Account,
                                s_AccountName,
                                s_Symbol,
                                s_Volume,

                                s_OrderID,
                                s_ActionType,
                                s_ExchangeID,
                                s_ExchangeInstID,
                                s_InsertDate,
                                s_InsertTime,
                                s_UpdateTime,
                                s_ExecResult,
                                s_StatusMsg,
                                s_LockStatus
                            ));

                            // An insert time that is non-empty, at most six characters and has no
                            // colon is read as an HHMMSS integer. For example, "93005" gives
                            // 93005/10000%100 = 9, 93005/100%100 = 30 and 93005%100 = 5, so
                            // "09:30:05". If the integer parse fails, insert_time stays empty.
                            string insert_date = "";
                            string insert_time = "";
                            if (s_InsertTime != "" && s_InsertTime.Length <= 6 && s_InsertTime.IndexOf(':') < 0)
                            {
                                int tmp_time = 0;
                                if (Int32.TryParse(s_InsertTime, out tmp_time))
                                {
                                    insert_time = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time / 10000) % 100, (tmp_time / 100) % 100, tmp_time % 100);
                                }
                            }
                            else
                            {
                                // A time that already has colons, is longer than six characters or
                                // is empty is kept as it is.
                                insert_time = s_InsertTime;
                            }

                            // An eight-or-more-character date is cut into its first four, next two
                            // and next two characters joined with slashes. An empty date becomes
                            // "-", and other lengths are kept as they are.
                            if (s_InsertDate.Length >= 8)
                            {
                                insert_date = s_InsertDate.Substring(0, 4) + "/" + s_InsertDate.Substring(4, 2) + "/" + s_InsertDate.Substring(6, 2);
                            }
                            else if (s_InsertDate == "")
                            {
                                insert_date = "-";
                            }
                            else
                            {
                                insert_date = s_InsertDate;
                            }
                            
                            // The date is never empty at this point, so the else branch below
                            // handles only the "-" case for a missing date.
                            if (insert_date != "" && insert_date != "-")
                            {
                                try
                                {
                                    // Only a ten-character date is converted. The date and time
                                    // are treated as UTC and moved to local time together, so the
                                    // local date can differ from the stored one near midnight.
                                    // Other lengths keep the original date and time.
                                    if (insert_date.Length == 10)
                                    {
                                        DateTime UTCTime = DateTime.SpecifyKind(DateTime.Parse(insert_date + " " + insert_time), DateTimeKind.Utc);
                                        DateTime dt_local = UTCTime.ToLocalTime();
                                        insert_date = dt_local.ToString("yyyy/MM/dd");
                                        insert_time = dt_local.ToString("HH:mm:ss");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A parse failure clears only the time; the date string is
                                    // kept.
                                    insert_time = "";
                                }
                            }
                            else
                            {
                                try
                                {
                                    insert_date = "-";
                                    // Without a date, the time alone is treated as UTC on the
                                    // current day and shown as local HH:mm:ss. An empty or
                                    // unparsable time becomes an empty string.
                                    insert_time = DateTime.SpecifyKind(DateTime.Parse(insert_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception ex)
                                {
                                    insert_time = "";
                                }
                            }

                            // The same HHMMSS expansion as for the insert time; for example,
                            // "140000" becomes "14:00:00".
                            if (s_UpdateTime != "" && s_UpdateTime.Length <= 6 && s_UpdateTime.IndexOf(':') < 0)
                            {
                                int tmp_time2 = 0;
                                if (Int32.TryParse(s_UpdateTime, out tmp_time2))
                                {
                                    s_UpdateTime = string.Format("{0:00}:{1:00}:{2:00}", (tmp_time2 / 10000) % 100, (tmp_time2 / 100) % 100, tmp_time2 % 100);
                                }
                            }

                            string UpdateTime = "";
                            if(s_UpdateTime != "")
                            {
                                try
                                {
                                    // Converted from UTC to local as a time of day only. Parse
                                    // gives it the current date, so only the HH:mm:ss part is
                                    // kept.
                                    UpdateTime = DateTime.SpecifyKind(DateTime.Parse(s_UpdateTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                }
                                catch (Exception ex)
                                {
                                    UpdateTime = "";
                                }
                            }

                            // Built with the converted date and times; all other fields are passed
                            // as the raw strings read above.
                            LockReportData tmp = new LockReportData(s_LoginID, s_UserName, s_BrokerID, s_BrokerName, s_Account, s_AccountName, s_Symbol, s_Volume,
                                s_OrderID, s_ActionType, s_ExchangeID, s_ExchangeInstID, insert_date, insert_time, UpdateTime, s_ExecResult, s_StatusMsg, s_LockStatus);
                            list_data.Add(tmp);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }

                    // Changes to the shared report list are queued to the Dispatcher at
                    // ContextIdle priority after all rows have been read, so the list changes only
                    // inside this callback. AccMask and list_data are captured for it.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            try
                            {
                                //clear old broker-account's record, only show lastest
                                foreach (LockReportData _LockReportData in Common.lockReportDatas.Cast<LockReportData>().ToList())
                                {
                                    // Old rows match by BrokerID, a dash and Account, so AccMask
                                    // must use that broker-account form. For example, BrokerID
                                    // "B1" and Account "A9" match "B1-A9".
                                    if (_LockReportData.BrokerID + "-" + _LockReportData.Account == AccMask)
                                    {
                                        Common.lockReportDatas.Remove(_LockReportData);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            //add new
                            foreach (LockReportData _LockReportData in list_data)
                            {
                                // New rows go through SendMessageToLockReport one at a time, in
                                // the order GetAccountData returned them.
                                SendMessageToLockReport(_LockReportData);
                            }

                            // Last() throws when list_data is empty, that is, when itemCount was 0
                            // or every row was skipped. In that case the catch below logs it after
                            // the account's old rows have already been removed.
                            Func.SendMessage(this, Define.MessageType.OrderManager, list_data.Last(), "OrderManager_LockReportScrollIntoView");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        return;

                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }

            #endregion
        }
    }
