/*
 * Routes each value handed to the report work task either into the report store or to order
 * sending, choosing the branch by the value's runtime type. Reports, exercise data, comb reports,
 * closed positions, lock reports and monitor data are wrapped in a store context keyed by a
 * channel key taken from the value. Position and account commands are keyed by the task key
 * instead. Order data skips the store and goes straight to the send methods. A value of no listed
 * type is ignored, and any exception is logged rather than rethrown.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using TCoreOrderService.Command;
using TCoreOrderService.Context;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Handles one keyed value from the task. The type tests run top to bottom and stop at the
        /// first match, so a value that fits more than one listed type is handled only by the
        /// earliest branch. A null value matches no pattern and does nothing.
        /// </summary>
        private void OnReportWorkSetTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            // The try covers every branch, so a failure in a store feed or an order send is logged
            // here and never reaches whoever invoked this handler.
            try
            {
                // Filled, spread and sliced reports are tested before the general ExecutionReport
                // case. Whenever one of them would also match that later test, it still reaches
                // its own store context type.
                if (value is FilledReport filledReport)
                {
                    var context = new FilledReportStoreDataContext { Key = filledReport.ToChannelKey(), Value = filledReport };
                    _reportStore.Feed(context);
                }
                else if (value is SpreadReport spreadReport)
                {
                    var context = new SpreadReportStoreDataContext { Key = spreadReport.ToChannelKey(), Value = spreadReport };
                    _reportStore.Feed(context);
                }
                else if (value is SlicedReport slicedReport)
                {
                    var context = new SlicedReportStoreDataContext { Key = slicedReport.ToChannelKey(), Value = slicedReport };
                    _reportStore.Feed(context);
                }
                else if (value is StrategyReport strategyReport)
                {
                    // The cast makes ToChannelKey resolve against ExecutionReport rather than
                    // StrategyReport, so the key comes from the ExecutionReport form of the call.
                    var context = new StrategyReportStoreDataContext { Key = ((ExecutionReport)strategyReport).ToChannelKey(), Value = strategyReport };
                    _reportStore.Feed(context);
                }
                else if (value is ExecutionReport executionReport)
                {
                    // Takes any execution report that none of the more specific report branches
                    // above matched.
                    var context = new ExecutionReportStoreDataContext { Key = executionReport.ToChannelKey(), Value = executionReport };
                    _reportStore.Feed(context);
                }
                else if (value is AddAccountPositionCommand addAccountPositionCommand)
                {
                    // Position and account commands are keyed by the incoming task key rather than
                    // by a key derived from the value. All six command branches share
                    // PositionCommandStoreContext and differ only in the command they store.
                    var context = new PositionCommandStoreContext { Key = key, Value = addAccountPositionCommand };
                    _reportStore.Feed(context);
                }
                else if (value is RemoveAccountPositionsCommand removeAccountPositionsCommand)
                {
                    var context = new PositionCommandStoreContext { Key = key, Value = removeAccountPositionsCommand };
                    _reportStore.Feed(context);
                }
                else if (value is AddAccountCombPositionCommand addAccountCombPositionCommand)
                {
                    var context = new PositionCommandStoreContext { Key = key, Value = addAccountCombPositionCommand };
                    _reportStore.Feed(context);
                }
                else if (value is RemoveAccountCombPositionsCommand removeAccountCombPositionsCommand)
                {
                    var context = new PositionCommandStoreContext { Key = key, Value = removeAccountCombPositionsCommand };
                    _reportStore.Feed(context);
                }
                else if (value is AccountUpdateCommand accountUpdateCommand)
                {
                    var context = new PositionCommandStoreContext { Key = key, Value = accountUpdateCommand };
                    _reportStore.Feed(context);
                }
                else if (value is UpdatePositionTrackerCommand updatePositionTrackerCommand)
                {
                    var context = new PositionCommandStoreContext { Key = key, Value = updatePositionTrackerCommand };
                    _reportStore.Feed(context);
                }
                else if (value is OrderData orderData)
                {
                    // Order data is not stored here; it is handed to the send path instead.
                    DoSendOrder(orderData);
                }
                else if (value is SpreadOrderData spreadOrderData)
                {
                    DoSendSpreadOrder(spreadOrderData);
                }
                else if (value is AddAccountMarginCommand addAccountMarginCommand)
                {
                    // The key comes from the nested margin's channel key, not from the command
                    // itself.
                    var context = new MarginCommandStoreContext { Key = addAccountMarginCommand.Margin.ToChannelKey(), Value = addAccountMarginCommand };
                    _reportStore.Feed(context);
                }
                else if (value is AddHedgePoolCommand addHedgePoolCommand)
                {
                    // Hedge pool commands are keyed by the pool's ReportID directly; if HedgePool
                    // is null, reading it throws and the catch below logs the exception.
                    var context = new HedgePoolCommandStoreContext { Key = addHedgePoolCommand.HedgePool.ReportID, Value = addHedgePoolCommand };
                    _reportStore.Feed(context);
                }
                else if (value is ExerciseData exerciseData)
                {
                    // The remaining data types each get their own context type, keyed by their own
                    // channel key, before being fed to the store.
                    var context = new ExerciseDataStoreDataContext { Key = exerciseData.ToChannelKey(), Value = exerciseData };
                    _reportStore.Feed(context);
                }
                else if (value is CombReportData combReportData)
                {
                    var context = new CombReportDataStoreDataContext { Key = combReportData.ToChannelKey(), Value = combReportData };
                    _reportStore.Feed(context);
                }
                else if (value is ClosedPositionData closedPositionData)
                {
                    var context = new ClosedPositionDataStoreDataContext { Key = closedPositionData.ToChannelKey(), Value = closedPositionData };
                    _reportStore.Feed(context);
                }
                else if (value is LockReportData lockReportData)
                {
                    var context = new LockReportDataStoreDataContext { Key = lockReportData.ToChannelKey(), Value = lockReportData };
                    _reportStore.Feed(context);
                }
                else if (value is ReportMonitorData reportMonitorData)
                {
                    var context = new ReportMonitorDataStoreDataContext { Key = reportMonitorData.ToChannelKey(), Value = reportMonitorData };
                    _reportStore.Feed(context);
                }
                else if (value is ReportMonitorAlert reportMonitorAlert)
                {
                    var context = new ReportMonitorAlertStoreDataContext { Key = reportMonitorAlert.ToChannelKey(), Value = reportMonitorAlert };
                    _reportStore.Feed(context);
                }
                else if (value is ReportMonitorAlertHistory reportMonitorAlertHistory)
                {
                    var context = new ReportMonitorAlertHistoryStoreDataContext { Key = reportMonitorAlertHistory.ToChannelKey(), Value = reportMonitorAlertHistory };
                    _reportStore.Feed(context);
                }
            }
            catch (Exception e)
            {
                // The exception is logged with this service as the source and then swallowed, so
                // the value that caused it is dropped.
                _logManager.Error(this, e);
            }
        }
    }
}
