/*
 * Defines the item types that the order service's queues carry. An abstract base turns the key,
 * value and task of EPDedicatedEventBase into settable properties, and there is one empty subclass
 * per kind of queued work. The subclasses differ only in their type, so the type alone picks the
 * registered task that handles an item. The kinds are grouped as command, store and work-set
 * contexts.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;

namespace TCoreOrderService.Context
{
    /// <summary>
    /// An item of the service's work set or report store queue: the queue runs the task registered for the
    /// item's type with its key and value.
    /// </summary>
    public abstract class DataContext : EPDedicatedEventBase
    {
        /// <summary>
        /// Plain auto-properties with no checks, so a context may carry a null key or value.
        /// </summary>
        public override string Key { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// Null until assigned; an item whose task was never set has nothing to run.
        /// </summary>
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// Adds no members. Because lookup goes by type, a new kind of queued work needs its own
    /// subclass, and two kinds sharing one class would share one task.
    /// </summary>
    public class ClosedPositionCommandContext : DataContext { }
    public class ClosedPositionDataStoreDataContext : DataContext { }
    public class ClosedPositionDataWorkSetDataContext : DataContext { }
    public class CombReportCommandContext : DataContext { }
    public class CombReportDataStoreDataContext : DataContext { }
    public class CombReportDataWorkSetDataContext : DataContext { }
    /// <summary>
    /// Not every family has all three contexts. Execution, filled, sliced, spread and strategy
    /// reports have store and work-set contexts but no command context, and
    /// OrderCommandWorkSetContext has no store counterpart.
    /// </summary>
    public class ExecutionReportStoreDataContext : DataContext { }
    public class ExecutionReportWorkSetDataContext : DataContext { }
    public class ExerciseCommandContext : DataContext { }
    public class ExerciseDataStoreDataContext : DataContext { }
    public class ExerciseDataWorkSetDataContext : DataContext { }
    public class FilledReportStoreDataContext : DataContext { }
    public class FilledReportWorkSetDataContext : DataContext { }
    public class HedgePoolCommandStoreContext : DataContext { }
    public class HedgePoolCommandWorkSetContext : DataContext { }
    public class LockReportCommandContext : DataContext { }
    public class LockReportDataStoreDataContext : DataContext { }
    public class LockReportDataWorkSetDataContext : DataContext { }
    public class MarginCommandStoreContext : DataContext { }
    public class MarginCommandWorkSetContext : DataContext { }
    public class OrderCommandWorkSetContext : DataContext { }
    public class PositionCommandStoreContext : DataContext { }
    public class PositionCommandWorkSetContext : DataContext { }
    public class ReportCommandContext : DataContext { }
    public class ReportMonitorAlertCommandContext : DataContext { }
    public class ReportMonitorAlertHistoryCommandContext : DataContext { }
    public class ReportMonitorAlertHistoryStoreDataContext : DataContext { }
    public class ReportMonitorAlertHistoryWorkSetDataContext : DataContext { }
    public class ReportMonitorAlertStoreDataContext : DataContext { }
    public class ReportMonitorAlertWorkSetDataContext : DataContext { }
    public class ReportMonitorCommandContext : DataContext { }
    public class ReportMonitorDataStoreDataContext : DataContext { }
    public class ReportMonitorDataWorkSetDataContext : DataContext { }
    /// <summary>
    /// Stands alone, with no store or work-set pair.
    /// </summary>
    public class ReportResetContext : DataContext { }
    public class SlicedReportStoreDataContext : DataContext { }
    public class SlicedReportWorkSetDataContext : DataContext { }
    public class SpreadReportStoreDataContext : DataContext { }
    public class SpreadReportWorkSetDataContext : DataContext { }
    public class StrategyReportStoreDataContext : DataContext { }
    public class StrategyReportWorkSetDataContext : DataContext { }
}
