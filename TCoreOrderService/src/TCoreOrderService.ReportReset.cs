/*
 * Handles report, position, margin and monitor traffic for the order service. FeedReportReset
 * builds two dedicated event services from _dsFactor. One is a work set whose tasks all call
 * OnReportWorkSetTask, and the other is a report store whose tasks all call OnReportStoreTask;
 * each task is registered for one context type. OnReportStoreTask checks the runtime type of each
 * value it receives. Report and data objects are stored, for some kinds, and raised as service
 * events, while request and command objects are answered by Reply methods or sent to _tradeApi.
 * DoReportReset clears the execution and filled report caches under their writer locks and then
 * raises OnReportReset. ReplyLockReportData reads cached lock report data under a reader lock and
 * sends it out one item at a time. _queryMarginCallback links a margin query to the AccountMore
 * margin that later answers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Runtime.InteropServices;

using System.Xml.Serialization;

using Newtonsoft.Json;

using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;




using TCoreOrderService.Command;
using TCoreOrderService.Context;
using TCTradeWrapperAPILib;
using System.Collections.Concurrent;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region -- Service Events --


        #region IAccountService
        /// <summary>
        /// Answers a lock report request from the _lockReportDatas cache. Matching entries are
        /// copied into a local list, and then OnLockReportData is raised once per entry with the
        /// request's TxID. The third argument is true only for the final entry. Any exception is
        /// logged to _logManager and not rethrown, so the caller never sees a failure.
        /// </summary>
        private void ReplyLockReportData(LockReportRequest request)
        {
            try
            {
                // When no handler is attached, the cache is not read at all and nothing is sent.
                if (OnLockReportData != null)
                {
                    LockReportData lockReportData = null;
                    // Items are copied into this local list so that the events below are raised
                    // after the reader lock has been released. Handlers therefore never run while
                    // _LockReportLock is held.
                    List<LockReportData> data = new List<LockReportData>();

                    string key = request.ToAccountKey();
                    // An account key that counts as empty means every account. All lists in
                    // _lockReportDatas are then merged into one reply. Any other key selects only
                    // the list stored under that key.
                    if (LockReportRequest.IsEmptyAccountAccountKey(key))
                    {
                        // A timeout of -1 makes the call wait with no time limit until the reader
                        // lock is granted.
                        _LockReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (KeyValuePair<string, List<LockReportData>> pair in _lockReportDatas)
                            {
                                List<LockReportData> lockReportDatas= pair.Value;
                                foreach (LockReportData item in lockReportDatas)
                                {
                                    lockReportData = item;
                                    // Null entries in the cached lists are skipped, so handlers
                                    // never receive a null item.
                                    if (lockReportData != null)
                                    {
                                        data.Add(lockReportData);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _LockReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        // If the key has no entry, data stays empty. The loop below then raises no
                        // event at all, not even one flagged as last.
                        if (_lockReportDatas.ContainsKey(key))
                        {
                            List<LockReportData> lockReportDatas= _lockReportDatas[key];
                            _LockReportLock.AcquireReaderLock(-1);
                            try
                            {
                                foreach (LockReportData item in lockReportDatas)
                                {
                                    lockReportData = item;
                                    if (lockReportData != null)
                                    {
                                        data.Add(lockReportData);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                            _LockReportLock.ReleaseReaderLock();
                        }
                    }

                    // Example: with three entries the flags sent are false, false, true. With a
                    // single entry that entry is sent with true.
                    for (int i = 0; i < data.Count; i++)
                    {
                        lockReportData = data[i];
                        if (i == data.Count - 1)
                        {
                            OnLockReportData?.Invoke(lockReportData, request.TxID, true); 
                        }
                        else
                        {
                            OnLockReportData?.Invoke(lockReportData, request.TxID, false); 
                        }
                    }
                    data.Clear();
                }
            }
            catch (Exception ex)
            {

                _logManager.Error(this, ex);
            }
        }
        #endregion



        #region IProcessMessageService

        /// <summary>
        /// Rebuilds the work set and the report store. Each call creates a fresh GUID and uses it
        /// to build new IDs for both services. If services from an earlier call exist, they are
        /// destroyed through their stored IDs before the new ones are fetched. A failure is written
        /// to Trace and not rethrown.
        /// </summary>
        private void FeedReportReset(string serviceGUID)
        {
            try
            {
                // Both service IDs get this same GUID as a prefix. This ties the two services made
                // by one call together and keeps them apart from those of earlier calls.
                string guid = Guid.NewGuid().ToString();

                // The stored ID is empty before the first call, so nothing is destroyed then.
                // After that, each call releases the previous work set before creating its
                // replacement.
                if (!string.IsNullOrEmpty(_orderWorkSetID))
                {
                    _dsFactor.DestroyDedicatedEventService(_orderWorkSetID);
                }
                _orderWorkSetID = guid+"TCoreOrderService_workSet";
                IDedicatedEventService orderWorkSet =_dsFactor.FetchDedicatedEventService(_orderWorkSetID);
                
                // Each AddTask links a task name and a context type to OnReportWorkSetTask. The
                // calls are chained, so every registration lands on the same service. All sixteen
                // tasks share one handler, which must tell the payloads apart by itself.
                orderWorkSet.AddTask("OnReportWorkSetTask1", typeof(PositionCommandWorkSetContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask2", typeof(OrderCommandWorkSetContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask3", typeof(ExecutionReportWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask4", typeof(FilledReportWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask5", typeof(MarginCommandWorkSetContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask6", typeof(global::TCoreOrderService.Context.HedgePoolCommandWorkSetContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask7", typeof(StrategyReportWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask8", typeof(SpreadReportWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask9", typeof(ExerciseDataWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask10", typeof(CombReportDataWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask11", typeof(ClosedPositionDataWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask12", typeof(LockReportDataWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask13", typeof(SlicedReportWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask14", typeof(ReportMonitorDataWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask15", typeof(ReportMonitorAlertWorkSetDataContext), OnReportWorkSetTask)
                        .AddTask("OnReportWorkSetTask16", typeof(ReportMonitorAlertHistoryWorkSetDataContext), OnReportWorkSetTask);

                // The field is set only after all sixteen tasks are registered.
                this._orderWorkSet = orderWorkSet;


                // The report store follows the same pattern: destroy the old one by its stored ID,
                // then fetch a new one under the new GUID.
                if (!string.IsNullOrEmpty(_reportStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_reportStoreID);
                }
                _reportStoreID = guid + "TCoreOrderService_querySet";
                IDedicatedEventService reportStore = _dsFactor.FetchDedicatedEventService(_reportStoreID, 1);
                
                // All twenty-four report store contexts go to OnReportStoreTask. That handler
                // decides what to do from the runtime type of the value, not from the task name.
                reportStore.AddTask("OnReportStoreTask1", typeof(ReportCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask2", typeof(ExecutionReportStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask3", typeof(ReportResetContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask4", typeof(PositionCommandStoreContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask5", typeof(FilledReportStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask6", typeof(MarginCommandStoreContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask7", typeof(global::TCoreOrderService.Context.HedgePoolCommandStoreContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask8", typeof(StrategyReportStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask9", typeof(SpreadReportStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask10", typeof(ExerciseDataStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask11", typeof(ExerciseCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask12", typeof(CombReportDataStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask13", typeof(CombReportCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask14", typeof(ClosedPositionDataStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask15", typeof(ClosedPositionCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask16", typeof(LockReportDataStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask17", typeof(LockReportCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask18", typeof(SlicedReportStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask19", typeof(ReportMonitorDataStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask20", typeof(ReportMonitorCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask21", typeof(ReportMonitorAlertStoreDataContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask22", typeof(ReportMonitorAlertCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask23", typeof(ReportMonitorAlertHistoryCommandContext), OnReportStoreTask)
                        .AddTask("OnReportStoreTask24", typeof(ReportMonitorAlertHistoryStoreDataContext), OnReportStoreTask);

                this._reportStore = reportStore;
                
            }
            catch (Exception ex)
            {
                // Errors here go to Trace with their message and stack trace, not to _logManager.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clears the cached execution and filled reports and then raises OnReportReset. Both
        /// groups are cleared before the event fires, so handlers of OnReportReset run after the
        /// caches are already empty.
        /// </summary>
        private void DoReportReset()
        {
            _executionReport.Clear();
            #region locked FillReportLock

            // The writer lock keeps readers of the filled report collections out while all three
            // are cleared. A reader therefore never sees one collection cleared and another not.
            _FillReportLock.AcquireWriterLock(-1);


            _filledReports.Clear();
            _filledReport_all.Clear();
            _filledReport_list_all.Clear();
            _FillReportLock.ReleaseWriterLock();
            #endregion unlocked FillReportLock

            #region locked ExecReportLock

            // Same rule for the three execution report collections under _ExecReportLock: they are
            // cleared together while the writer lock is held.
            _ExecReportLock.AcquireWriterLock(-1);
            _executionReport_all.Clear();
            _executionReport_list.Clear();
            _executionReport_list_all.Clear();
            _ExecReportLock.ReleaseWriterLock();
            #endregion

            // OnReportReset is raised only after both writer locks have been released.
            if (OnReportReset != null)
                OnReportReset.Invoke();
        }

        /// <summary>
        /// Handler for every report store task. It tries each known type in turn with as. The first
        /// type that matches handles the value and returns. A value that matches no type is
        /// ignored, and any exception is logged to _logManager. Because the checks run in this
        /// fixed order, a value that fits more than one listed type is handled by the first one
        /// that fits.
        /// </summary>
        private void OnReportStoreTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            try
            {
                // Filled, spread, sliced and execution reports are passed to their Store method
                // before their event is raised. Strategy reports are only forwarded and are not
                // stored here.
                FilledReport filledReport = value as FilledReport;
                if (filledReport != null)
                {
                    StoreFilledReport(filledReport);
                    if (OnFilledReport != null)
                        OnFilledReport.Invoke(filledReport, string.Empty, filledReport.IsLast);
                    return;
                }

               
                SpreadReport spreadReport = value as SpreadReport;
                if (spreadReport != null)
                {
                    StoreSpreadReport(spreadReport);
                    if (OnSpreadReport != null)
                        OnSpreadReport.Invoke(spreadReport, spreadReport.BrokerID + "-" + spreadReport.Account, spreadReport.IsLast);

                    return;
                }

                SlicedReport slicedReport = value as SlicedReport;
                if (slicedReport != null)
                {
                    StoreSlicedReport(slicedReport);
                    if (OnSlicedReport != null)
                        OnSlicedReport.Invoke(slicedReport, slicedReport.BrokerID + "-" + slicedReport.Account, slicedReport.IsLast);

                    return;
                }


                StrategyReport strategyReport = value as StrategyReport;
                if (strategyReport != null)
                {
                    if (OnStrategyReport != null)
                        OnStrategyReport.Invoke(strategyReport, strategyReport.Strategy, strategyReport.IsLast);

                    return;
                }

                ExecutionReport executionReport = value as ExecutionReport;
                if (executionReport != null)
                {
                    StoreExecutionReport(executionReport);
                    if (OnExecutionReport != null)
                        OnExecutionReport.Invoke(executionReport, string.Empty, executionReport.IsLast);

                    return;
                }

                // A ReportRequest is routed by its Command to one of six Reply methods. A command
                // that matches none of them is consumed with no reply.
                ReportRequest reportRequest = value as ReportRequest;
                if (reportRequest != null)
                {
                    if (reportRequest.Command.Equals(ReportCommand.SpreadReportRequest))
                    {
                        ReplySpreadReport(reportRequest);
                    }
                    else if (reportRequest.Command.Equals(ReportCommand.SlicedReportRequest))
                    {
                        ReplySlicedReport(reportRequest);
                    }
                    else if (reportRequest.Command.Equals(ReportCommand.StrategyReportRequest))
                    {
                        ReplyStrategyReport(reportRequest);
                    }
                    else if (reportRequest.Command.Equals(ReportCommand.ExecutionReportRequest))
                    {
                        ReplyExecutionReport(reportRequest);
                    }
                    else if (reportRequest.Command.Equals(ReportCommand.FilledReportRequest))
                    {
                        ReplyFilledReport(reportRequest);
                    }
                    else if (reportRequest.Command.Equals(ReportCommand.ActvieReportRequest))
                    {
                        ReplyActiveReport(reportRequest);
                    }
                    return;
                }

                // StorePosition returns a position or null, and null raises nothing. The value of
                // iUpdateType picks the event: 33 raises OnGrpAcctPosition, 34 raises
                // OnStrategyPosition, 35 the sim event, 36 OnSpreadPosition, and any other value
                // raises OnPosition. Each event carries the command's isLast flag.
                AddAccountPositionCommand addAccountPosition = value as AddAccountPositionCommand;
                if (addAccountPosition != null)
                {
                    Position position = StorePosition(addAccountPosition.Position);
                    if (position != null)
                    {
                        if (position.iUpdateType == 33)
                        {
                            if (OnGrpAcctPosition != null)
                                OnGrpAcctPosition.Invoke(position, string.Empty, addAccountPosition.isLast);
                        }
                        else if (position.iUpdateType == 34)
                        {
                            if (OnStrategyPosition != null)
                                OnStrategyPosition.Invoke(position, string.Empty, addAccountPosition.isLast);
                        }
                        else if (position.iUpdateType == 35)
                        {
                            // For update type 35, the event gets the entry from _simPositions
                            // under the position's symbol, not the returned position. If the
                            // symbol is not in _simPositions, nothing is raised.
                            if (_simPositions.ContainsKey(position.Symbol))
                            {
                                if (OnSimPosition != null)
                                    OnSimPosition.Invoke(_simPositions[position.Symbol], addAccountPosition.isLast);
                            }
                            
                        }
                        else if (position.iUpdateType == 36)
                        {
                            if (OnSpreadPosition != null)
                                OnSpreadPosition.Invoke(position, string.Empty, addAccountPosition.isLast);
                        }
                        else
                        {
                            if (OnPosition != null)
                            {
                                bool isMultiLeg = position.IsMultiLegs;
                                OnPosition.Invoke(position, string.Empty, addAccountPosition.isLast);
                            }
                        }                        
                    }
                    return;
                }

                RemoveAccountPositionsCommand removeAccountPositions = value as RemoveAccountPositionsCommand;
                if (removeAccountPositions != null)
                {
                    // Positions are removed from the store first. Then PositionType 1 raises the
                    // group account removal event, and any other value raises OnPositionRemove.
                    RemovePositions(removeAccountPositions);
                    if (removeAccountPositions.PositionType == 1)
                    {
                        if (OnGrpAcctPositionRemove != null)
                            OnGrpAcctPositionRemove.Invoke(removeAccountPositions.Exchange, removeAccountPositions.BrokerID, removeAccountPositions.AccountID, removeAccountPositions.Symbols);
                    }
                    else
                    {
                        if (OnPositionRemove != null)
                            OnPositionRemove.Invoke(removeAccountPositions.Exchange, removeAccountPositions.BrokerID, removeAccountPositions.AccountID, removeAccountPositions.Symbols);
                    }
                    return;
                }

                AddAccountCombPositionCommand addAccountCombPosition = value as AddAccountCombPositionCommand;
                if (addAccountCombPosition != null)
                {
                    // Comb positions follow the single position path: they are stored, and
                    // OnCombPosition is raised only when the store returns a position.
                    Position position = StoreCombPosition(addAccountCombPosition.Position);
                    if (position != null)
                    {
                        if (OnCombPosition != null)
                            OnCombPosition.Invoke(position, string.Empty, addAccountCombPosition.isLast);
                    }
                    return;
                }

                RemoveAccountCombPositionsCommand removeAccountCombPositions = value as RemoveAccountCombPositionsCommand;
                if (removeAccountCombPositions != null)
                {
                    RemoveCombPositions(removeAccountCombPositions);
                    if (OnCombPositionRemove != null)
                        OnCombPositionRemove.Invoke(removeAccountCombPositions.Exchange, removeAccountCombPositions.BrokerID, removeAccountCombPositions.AccountID, removeAccountCombPositions.Symbols);
                    return;
                }

                // An AccountUpdateCommand only sets bFireAccountUpdate. No event is raised here.
                if (value is AccountUpdateCommand)
                {
                    bFireAccountUpdate = true;
                    return;
                }            
                
                UpdatePositionTrackerCommand updatePosTrackerCmd = value as UpdatePositionTrackerCommand;
                if (updatePosTrackerCmd != null)
                {
                    SendPositionTracker(updatePosTrackerCmd.posTrackerData);
                    return;
                }

                PositionRequestCommand positionRequest = value as PositionRequestCommand;
                if (positionRequest != null)
                {

                    // PositionType 1, 2 and 3 choose the group account, strategy and spread
                    // replies. Any other value sends the plain position reply and then also sends
                    // a position tracker snapshot.
                    if (positionRequest.PositionType == 1)
                    {
                        ReplyGrpAcctPosition(positionRequest);
                    }
                    else if (positionRequest.PositionType == 2)
                    {
                        ReplyStrategyPosition(positionRequest);
                    }
                    else if (positionRequest.PositionType == 3)
                    {
                        ReplySpreadPosition(positionRequest);
                    }              
                    else
                    {
                        ReplyPosition(positionRequest);
                        // The tracker item is created on first use and reused by later requests.
                        if (m_adiPosTracker == null)
                            m_adiPosTracker = GetPositionTrackerItem();
                        string posTrackerData = "";
                        // Locking the shared tracker item keeps the fill by GetPositionTracker and
                        // the read by GetSubKeys together. Two requests therefore cannot
                        // interleave on the same object. Only the string that was read is used
                        // after the lock is released.
                        lock (m_adiPosTracker)
                        {
                            _tradeApi.GetPositionTracker(m_adiPosTracker);
                            posTrackerData = m_adiPosTracker.GetSubKeys("GetAllData");                                
                        }
                        SendPositionTracker(posTrackerData);
                    }
                    return;
                }

                CombPositionRequestCommand combPositionRequest = value as CombPositionRequestCommand;
                if (combPositionRequest != null)
                {
                    ReplyCombPosition(combPositionRequest);
                    return;
                }

                AddAccountMarginCommand addAccountMargin = value as AddAccountMarginCommand;
                if (addAccountMargin != null)
                {
                    // Balance margins are stored and raised with the last flag set to true.
                    // AccountMore margins complete a pending query callback. Margins of any other
                    // type are ignored.
                    if (addAccountMargin.Margin.MarginDataType== MarginDataType.Balance)
                    {
                        BalanceMargin balanceMargin = StoreMargin(addAccountMargin.Margin);
                        if (balanceMargin != null)
                        {
                            if (OnBalanceMargin != null)
                                OnBalanceMargin.Invoke(balanceMargin, string.Empty, true);
                        }
                    }
                    else if (addAccountMargin.Margin.MarginDataType == MarginDataType.AccountMore)
                    {
                        Action<object> callback = null;
                        // The callback is looked up and removed under the same lock, so it is
                        // taken at most once. TryRemove's out parameter replaces the value read
                        // just before it. If an AccountMore margin arrives with no pending
                        // callback for its account key, nothing is done with it.
                        lock (_queryMarginCallback)
                        {
                            if (_queryMarginCallback.ContainsKey(addAccountMargin.Margin.ToAccountKey()))
                            {
                                callback = _queryMarginCallback[addAccountMargin.Margin.ToAccountKey()];
                                _queryMarginCallback.TryRemove(addAccountMargin.Margin.ToAccountKey(), out callback);
                            }
                        }
                        if(callback != null)
                            callback(addAccountMargin.Margin.clone());
                    }
                    return;
                }

                MarginRequestCommand marginRequest = value as MarginRequestCommand;
                if (marginRequest != null)
                {
                    // A margin query sends a request to _tradeApi and registers the callback under
                    // the request's account key. The matching AccountMore margin handled above
                    // later invokes that callback. If a callback is already pending for the same
                    // key, the new one is not registered.
                    if (marginRequest.CommandType == MarginCommandType.MarginQuery)
                    {
                        _tradeApi.QueryAccountData(0x05, marginRequest.BrokerID, marginRequest.AccountID);

                        lock (_queryMarginCallback)
                        {
                            if (!_queryMarginCallback.ContainsKey(marginRequest.ToAccountKey()))
                                _queryMarginCallback[marginRequest.ToAccountKey()] = marginRequest.Callback;
                        }
                        
                        return;
                    }
                    else if (marginRequest.CommandType == MarginCommandType.MarginRequest)
                    {
                        // MarginRequest is answered straight away by ReplyMargin. Any other
                        // command type is consumed with no action.
                        ReplyMargin(marginRequest);
                    }


                    return;
                }

                global::TCoreOrderService.Command.HedgePoolRequestCommand hedgePoolRequest = value as global::TCoreOrderService.Command.HedgePoolRequestCommand;
                if (hedgePoolRequest != null)
                {
                    ReplyHedgePool(hedgePoolRequest);
                    return;
                }

                global::TCoreOrderService.Command.AddHedgePoolCommand addHedgePool = value as global::TCoreOrderService.Command.AddHedgePoolCommand;
                if (addHedgePool != null)
                {
                    // A hedge pool is stored, and OnHedgePool is raised with the last flag true
                    // only when the store returns a non-null pool.
                    HedgePool hedgePool = StoreHedgePool(addHedgePool.HedgePool);
                    if (hedgePool != null)
                    {
                        if (OnHedgePool != null)
                            OnHedgePool.Invoke(hedgePool, string.Empty, true);
                    }
                    return;
                }

                // From here on, each request type is answered by its Reply method. The matching
                // data type is forwarded to its event with the item's own IsLast flag and is not
                // stored here.
                ExerciseRequest exerciseRequest = value as ExerciseRequest;
                if (exerciseRequest != null)
                {
                    ReplyExerciseData(exerciseRequest);
                    return;
                }

                ExerciseData exerciseData = value as ExerciseData;
                if (exerciseData != null)
                {
                    if (OnExerciseData != null)
                        OnExerciseData.Invoke(exerciseData, string.Empty, exerciseData.IsLast);
                    return;
                }

                CombReportRequest combReportRequest = value as CombReportRequest;
                if (combReportRequest != null)
                {
                    ReplyCombReportData(combReportRequest);
                    return;
                }

                CombReportData combReportData = value as CombReportData;
                if (combReportData != null)
                {
                    if (OnCombReportData != null)
                        OnCombReportData.Invoke(combReportData, string.Empty, combReportData.IsLast);
                    return;
                }

                ClosedPositionRequest closedPositionRequest = value as ClosedPositionRequest;
                if (closedPositionRequest != null)
                {
                    ReplyClosedPositionData(closedPositionRequest);
                    return;
                }

                ClosedPositionData closedPositionData = value as ClosedPositionData;
                if (closedPositionData != null)
                {
                    if (OnClosedPositionData != null)
                        OnClosedPositionData.Invoke(closedPositionData, string.Empty, closedPositionData.IsLast);
                    return;
                }

                // Lock report requests are answered by ReplyLockReportData from the cache.
                // LockReportData that arrives here is only logged at debug level with its OrderID
                // and forwarded.
                LockReportRequest lockReportRequest = value as LockReportRequest;
                if (lockReportRequest != null)
                {
                    ReplyLockReportData(lockReportRequest);
                    return;
                }

                LockReportData lockReportData = value as LockReportData;
                if (lockReportData != null)
                {
                    if (OnLockReportData != null)
                    {
                        _logManager.Debug(this, "[OnReportStoreTask] OrderID=" + lockReportData.OrderID);
                        OnLockReportData.Invoke(lockReportData, string.Empty, lockReportData.IsLast);
                    }
                    return;
                }

                // Report monitor requests and data follow the same rule: requests go to
                // ReplyReportMonitorData, and data is forwarded as it is.
                ReportMonitorRequest reportMonitorRequest = value as ReportMonitorRequest;
                if (reportMonitorRequest != null)
                {
                    ReplyReportMonitorData(reportMonitorRequest);
                    return;
                }

                ReportMonitorData reportMonitorData = value as ReportMonitorData;
                if (reportMonitorData != null)
                {
                    if (OnReportMonitorData != null)
                        OnReportMonitorData.Invoke(reportMonitorData, string.Empty, reportMonitorData.IsLast);
                    return;
                }

                // Alert and alert history requests each have their own Reply method. These checks
                // come before the alert data checks below.
                ReportMonitorAlertRequest reportMonitorAlertRequest= value as ReportMonitorAlertRequest;
                if (reportMonitorAlertRequest != null)
                {
                    ReplyReportMonitorAlert(reportMonitorAlertRequest);
                    return;
                }

                ReportMonitorAlertHistoryRequest reportMonitorAlertHistoryRequest = value as ReportMonitorAlertHistoryRequest;
                if (reportMonitorAlertHistoryRequest != null)
                {
                    ReplyReportMonitorAlertHistory(reportMonitorAlertHistoryRequest);
                    return;
                }

                // An alert whose AlertID is in _delete_reportMonitorAlert_list raises
                // OnDeleteReportMonitorAlert instead of OnReportMonitorAlert. A null or empty
                // AlertID is never treated as deleted.
                ReportMonitorAlert reportMonitorAlert = value as ReportMonitorAlert;
                if (reportMonitorAlert != null)
                {
                    bool isDeleted = false;
                    if (!string.IsNullOrEmpty(reportMonitorAlert.AlertID) && _delete_reportMonitorAlert_list.Contains(reportMonitorAlert.AlertID))
                        isDeleted = true;

                    if (isDeleted)
                    {
                        if (OnDeleteReportMonitorAlert != null)
                            OnDeleteReportMonitorAlert.Invoke(reportMonitorAlert, string.Empty, reportMonitorAlert.IsLast);
                    }
                    else
                    {
                        if (OnReportMonitorAlert != null)
                            OnReportMonitorAlert.Invoke(reportMonitorAlert, string.Empty, reportMonitorAlert.IsLast);
                    }
                    return;
                }

                // Alert history items are forwarded unchanged with their own IsLast flag.
                ReportMonitorAlertHistory reportMonitorAlertHistory = value as ReportMonitorAlertHistory;
                if (reportMonitorAlertHistory != null)
                {
                    if (OnReportMonitorAlertHistory != null)
                        OnReportMonitorAlertHistory.Invoke(reportMonitorAlertHistory, string.Empty, reportMonitorAlertHistory.IsLast);
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception from any store, reply or handler ends processing of this value. It
                // is logged and not rethrown, so the task goes on to the next value.
                _logManager.Error(this, ex);
            }
        }

        #endregion

        #endregion
    }

} // End of namespace TCoreOrderService
