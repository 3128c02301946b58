using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace TCoreOrderService.Command
{
    public enum ReportCommand { ExecutionReportRequest, FilledReportRequest, ActvieReportRequest, StrategyReportRequest, SpreadReportRequest, SlicedReportRequest }
    public enum MarginCommandType { MarginRequest, MarginQuery }
    public enum ExerciseCommand { ExerciseDataRequest }
    public enum CombReportCommand { CombReportDataRequest }
    public enum ClosedPositionCommand { ClosedPositionDataRequest }
    public enum LockReportCommand { LockReportDataRequest }
    public enum ReportMonitorCommand { ReportMonitorDataRequest }
    public enum ReportMonitorAlertCommand { ReportMonitorAlertRequest }
    public enum ReportMonitorAlertHistoryCommand { ReportMonitorAlertHistoryRequest }

    /// <summary>
    /// A query put on the service's store queue: the reply goes to the account (or to every account when broker
    /// and account are empty) and carries the caller's TxID.
    /// </summary>
    public abstract class AccountRequest
    {
        public string Exchange { get; set; } = string.Empty;
        public string BrokerID { get; set; } = string.Empty;
        public string Account { get; set; } = string.Empty;
        public string TxID { get; set; }
        public Action<object> Callback { get; set; }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }

        /// <summary>True for the key of a request naming no broker and no account, that is a request for all accounts.</summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            return accountKey.EndsWith(string.Format(PuzzleConstant.AccountKeyFormat, string.Empty, string.Empty, string.Empty).Substring(1));
        }
    }

    /// <summary>A request that names its account as AccountID.</summary>
    public abstract class AccountIDRequest : AccountRequest
    {
        public string AccountID { get => Account; set => Account = value; }
    }

    public class ReportRequest : AccountRequest
    {
        public ReportCommand Command { get; set; }
        public SymbolType SymbolType { get; set; }
        public HashSet<string> Symbols { get; set; } = new HashSet<string>();
        public string StrategyGuid { get; set; }
        public string OrderGuid { get; set; }
    }

    public class ExerciseRequest : AccountRequest { public ExerciseCommand Command { get; set; } }
    public class CombReportRequest : AccountRequest { public CombReportCommand Command { get; set; } }
    public class ClosedPositionRequest : AccountRequest { public ClosedPositionCommand Command { get; set; } }
    public class LockReportRequest : AccountRequest { public LockReportCommand Command { get; set; } }
    public class ReportMonitorRequest : AccountRequest { public ReportMonitorCommand Command { get; set; } }
    public class ReportMonitorAlertRequest : AccountRequest { public ReportMonitorAlertCommand Command { get; set; } }
    public class ReportMonitorAlertHistoryRequest : AccountRequest { public ReportMonitorAlertHistoryCommand Command { get; set; } }

    /// <summary>Asks for the positions of an account (all symbols when Symbols is null). PositionType: 0 positions, 1 group account, 2 strategy, 3 spread.</summary>
    public abstract class AccountPositionsRequest : AccountIDRequest
    {
        public HashSet<string> Symbols { get; set; }
        public int PositionType { get; set; }
    }

    public class PositionRequestCommand : AccountPositionsRequest { }
    public class CombPositionRequestCommand : AccountPositionsRequest { }

    /// <summary>Positions of an account to drop (all of them when Symbols is null); PositionType 1 for group account positions.</summary>
    public abstract class AccountPositionsRemoval : AccountIDRequest
    {
        public List<string> Symbols { get; set; }
        public int PositionType { get; set; }
    }

    public class RemoveAccountPositionsCommand : AccountPositionsRemoval { }
    public class RemoveAccountCombPositionsCommand : AccountPositionsRemoval { }

    public class MarginRequestCommand : AccountIDRequest
    {
        public MarginCommandType CommandType { get; set; }
    }

    public class HedgePoolRequestCommand : AccountIDRequest { }

    /// <summary>A position to store and raise; isLast marks the last one of a batch.</summary>
    public abstract class PositionCommand
    {
        public Position Position { get; set; }
        public bool isLast { get; set; }
    }

    public class AddAccountPositionCommand : PositionCommand { }
    public class AddAccountCombPositionCommand : PositionCommand { }

    public class AccountUpdateCommand : AccountIDRequest { }

    public class UpdatePositionTrackerCommand
    {
        public string posTrackerData { get; set; }
    }

    public class AddAccountMarginCommand
    {
        public BalanceMargin Margin { get; set; }
    }

    public class AddHedgePoolCommand
    {
        public HedgePool HedgePool { get; set; }
    }
}
