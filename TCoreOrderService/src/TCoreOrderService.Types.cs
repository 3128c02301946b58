using Puzzle.Predefine.Domains.Services.Quote;
using System.Collections.Generic;

namespace TCoreOrderService
{
    /// <summary>Time in force codes of the trade API (its ROD, IOC and FOK numbers), with the service's other kinds after them.</summary>
    public enum GeneralTimeInForce { Null = 0, RestOfDay = 1, FillAndKill = 2, FillOrKill = 3, GoodTillCancel = 4, GoodTillDate = 5, GoodTillTime = 6, Oco = 7, Oto = 8 }

    /// <summary>Kinds of the trade API's position updates (the type of OnAccountUpdate).</summary>
    public enum RpcReturnValueType { RealTimePosition = 7, UsomCombPosition = 8, GetUscCombPosition = 11, ZTradePosition = 14, GetSimPosition = 35 }

    /// <summary>Execution types of the trade API's reports: 0 new, 1 part filled, 2 filled, 4 canceled, 5 replaced, 8 rejected (as the trade API numbers them), the rest after.</summary>
    public enum TCoreExecType
    {
        New = 0, PartialFill = 1, Fill = 2, DoneForDay = 3, Canceled = 4, PendingReplace = 5, PendingCancel = 6, Stopped = 7, Restated = 8,
        Calculated = 9, PendingNew = 10, Elimination = 11, Expired = 12, JudgmentPass = 13, TradePendingCancel = 14, FailJudgment = 15,
        Pending = 16, Triggered = 17, TriggerFail = 18, NotApplicable = 19
    }

    /// <summary>Topics of the trade API the service handles in TradeApi_OnSetTopic.</summary>
    public static class TCoreTopicName
    {
        public static class Subscirbe
        {
            public static readonly List<string> AllSubTopicName = new List<string>
            {
                "ProcessMessageServiceTopicName", "App_AvgPriceShowDigitLength", "App_ShortDollarGreeks", "App_OrderBoxClickType",
                "App_MarginIsInteger", "RETURN_USEDMARGIN", "InvestGroupSettingChange"
            };
        }
    }

    /// <summary>
    /// A trading-core symbol id, "TC.&lt;kind&gt;.&lt;exchange&gt;.&lt;product&gt;...": kind S is a stock, O an option, F a future
    /// (SymbolType.Futopt, the futures and options market); any other kind is unknown.
    /// </summary>
    public class SimpleTCSymbol
    {
        public SimpleTCSymbol(string symbol)
        {
            string[] parts = (symbol ?? string.Empty).Split('.');
            string kind = parts.Length > 1 ? parts[1] : string.Empty;
            SymbolType = kind == "S" ? SymbolType.Stock : kind == "O" ? SymbolType.Option : kind == "F" ? SymbolType.Futopt : SymbolType.Unknown;
        }

        public SymbolType SymbolType { get; private set; }
    }
}
