/*
 * Records that the order service shares with widgets: accounts, orders, margins, lock, combination
 * and exercise reports, closed positions, portfolios and spread orders. Most of them build two
 * string keys from their broker and account ids. The account key goes through
 * PuzzleConstant.AccountKeyFormat with an exchange slot, and the channel key is usually
 * "broker-account", which matches TradingAccount.ToString so a record can be tied to its account.
 * TradingAccount.update and BalanceMargin.update merge a newer record into an existing instance by
 * reflecting over every public read/write property. Only the TradingAccount version reports
 * whether anything changed.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A trading account the order service logs in; its text form "broker-account" is the account key.
    /// </summary>
    public class TradingAccount
    {
        public AccountGroupType AccountGroupType { get; set; }
        public string AccountId { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string BrokerGroup { get; set; }
        public string BrokerId { get; set; }
        public string BrokerName { get; set; }
        public string DisplayAccountType { get; set; }
        public string DisplayName { get; set; }
        public GrpAcctOrdTypeType GrpAcctOrdType { get; set; }
        public string LoginId { get; set; }
        public string MarginStyleType { get; set; }
        public string MultiplierType { get; set; }
        public string OrderExchange { get; set; }
        /// <summary>
        /// Starts as an empty set so callers can add to it without a null check. update replaces
        /// this reference with the other account's set rather than merging the contents.
        /// </summary>
        public HashSet<SymbolType> SymbolTypeHashSet { get; set; } = new HashSet<SymbolType>();
        /// <summary>
        /// Also starts empty. update swaps in the other account's list object.
        /// </summary>
        public List<SubAccount> SubAccounts { get; set; } = new List<SubAccount>();

        /// <summary>
        /// Copies the fields of another record of the same account into this one and tells
        /// whether any of them changed.
        /// </summary>
        public bool update(TradingAccount account)
        {
            bool changed = false;
            // GetProperties returns the public instance properties, including AccEnableTouchOrder,
            // AccNeedCheckSignDoc and Agreements declared below. The merge therefore covers every
            // property without naming any of them.
            foreach (var p in typeof(TradingAccount).GetProperties())
            {
                // Skips properties that cannot be both read and written. Every property shown here
                // has a getter and a setter, so at present none is skipped.
                if (!p.CanRead || !p.CanWrite) continue;
                // A null account makes this first GetValue throw, before any property has been
                // copied.
                object value = p.GetValue(account);
                // Static Equals handles nulls and compares strings and boxed enums by value, but
                // compares the HashSet and List by reference. For example, two records with equal
                // SubAccounts contents held in different list objects still count as a change, and
                // the incoming list replaces this one.
                if (Equals(p.GetValue(this), value)) continue;
                // Assigns the other record's value directly, so any collection is shared with the
                // other record from here on.
                p.SetValue(this, value);
                changed = true;
            }
            // True when at least one property differed. For example, an update that only changes
            // DisplayName returns true, and an identical record returns false.
            return changed;
        }

        public override string ToString()
        {
            // Gives the account key. For example, BrokerId "B1" and AccountId "A9" give "B1-A9".
            // string.Format writes a null id as empty, so a missing broker gives "-A9".
            return string.Format("{0}-{1}", BrokerId, AccountId);
        }
        public string AccEnableTouchOrder { get; set; }
        public string AccNeedCheckSignDoc { get; set; }
        public string Agreements { get; set; }
    }

    public class OrderData
    {
        public string AccountId { get; set; }
        public bool AutoAdditional { get; set; }
        public BSType BSType { get; set; }
        public decimal Breakeven { get; set; }
        public decimal BreakevenOffset { get; set; }
        public string BrokerId { get; set; }
        public int ByTickSize { get; set; }
        public string ChasePrice { get; set; }
        public decimal DayTrade { get; set; }
        public int DiscloseQty { get; set; }
        public string DisplayPrice { get; set; }
        public string Exchange { get; set; }
        public string ExtCommands { get; set; }
        public string GroupID { get; set; }
        public int GroupType { get; set; }
        public decimal Interval { get; set; }
        public decimal LeftoverAction { get; set; }
        public System.Action<string> OnErrorCallback { get; set; }
        public OpenCloseType OpenClose { get; set; }
        public OrderAction OrderAction { get; set; }
        public int OrderQty { get; set; }
        public OrderType OrderType { get; set; }
        public long Price { get; set; }
        public decimal ProtectMarket { get; set; }
        public string ReportID { get; set; }
        public int SlicedType { get; set; }
        public int SpreadType { get; set; }
        public decimal StopLossPrice { get; set; }
        public string StopPrice { get; set; }
        public string Strategy { get; set; }
        public string Symbol { get; set; }
        public SymbolType SymbolType { get; set; }
        public int Synthetic { get; set; }
        public decimal TakeProfitPrice { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public int TouchCondition { get; set; }
        public int TouchField { get; set; }
        public string TouchPrice { get; set; }
        public int TrailingAmount { get; set; }
        public int TrailingField { get; set; }
        public int TrailingType { get; set; }
        public string UserKey1 { get; set; }
        public decimal UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        public int Variance { get; set; }
        public Dictionary<string, string> dict_ExtraStr { get; set; }
        /// <summary>
        /// Starts empty so a sub-account split can be appended without a null check.
        /// </summary>
        public List<SubAcctOrdData> SubAcctOrder { get; set; } = new List<SubAcctOrdData>();

        public string ToChannelKey()
        {
            // Fills PuzzleConstant.ChannelKeyFormat with Exchange, Symbol, BrokerId and AccountId
            // in that order. The format string decides how they are joined.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerId, AccountId);
        }
    }

    public class BalanceMargin
    {
        /// <summary>broker, account, currency</summary>
        public const string KeyFormat = "{0}-{1}-{2}";
        public string AccountID { get; set; }
        public string BrokerID { get; set; }
        public string Commissions { get; set; }
        public string CurrMargin { get; set; }
        public string CurrencyToClient { get; set; }
        public decimal CurrencyToSystem { get; set; }
        public string Deposit { get; set; }
        public string DynamicEquity { get; set; }
        public string EndingBalance { get; set; }
        public string EstCommission { get; set; }
        public string ExcessEquity { get; set; }
        public string FloatProfitByDate { get; set; }
        public string FloatProfitByTrade { get; set; }
        public string FrozenCash { get; set; }
        public string FrozenCommission { get; set; }
        public string FrozenMargin { get; set; }
        public string GrossOptionPL { get; set; }
        public string GrossPL { get; set; }
        public string Key { get; set; }
        public MarginDataType MarginDataType { get; set; }
        public Dictionary<string, string> MarginStyleData { get; set; }
        public Dictionary<string, string> MarginStyleHeader { get; set; }
        public string MarginStyleType { get; set; }
        public string MarketPremium { get; set; }
        public string OptionPremium { get; set; }
        public string OptionPremiumCoin { get; set; }
        public string PnL { get; set; }
        public string RiskRate { get; set; }
        public string TdBSPnL { get; set; }
        public string TheoMktVal { get; set; }
        public string TheoMktValEquity { get; set; }
        public string TotalEquity { get; set; }
        public string TryExcessEquity { get; set; }
        public string Withdraw { get; set; }
        public string ToAccountKey()
        {
            // Passes an empty exchange in the first slot, so the margin account key carries no
            // exchange part.
            return string.Format(PuzzleConstant.AccountKeyFormat, string.Empty, BrokerID, AccountID);
        }

        public string ToChannelKey()
        {
            // Same "broker-account" form as TradingAccount.ToString. For example, BrokerID "B1"
            // and AccountID "A9" give "B1-A9", which ties the margin to that account.
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        public BalanceMargin clone()
        {
            // MemberwiseClone is shallow. The MarginStyleData and MarginStyleHeader dictionaries
            // stay shared between the copy and the original, while strings, decimals, enums and
            // the DateTime are independent.
            return (BalanceMargin)MemberwiseClone();
        }

        /// <summary>
        /// Copies the fields of a newer record of the same account into this one.
        /// </summary>
        public void update(BalanceMargin margin)
        {
            // Unlike TradingAccount.update, this overwrites every read/write property without
            // comparing and reports nothing. A null in the newer record replaces a value already
            // held, and Key, MarginDataType and TransactionTimeUTC are replaced too. A null margin
            // throws on the first GetValue.
            foreach (var p in typeof(BalanceMargin).GetProperties())
            {
                if (p.CanRead && p.CanWrite)
                    p.SetValue(this, p.GetValue(margin));
            }
        }
        public string AccountName { get; set; }
        public string AccountValueAtMarket { get; set; }
        public string BeginningBalance { get; set; }
        public string BrokerName { get; set; }
        public string BrokerageFee { get; set; }
        public string CashActivity { get; set; }
        public string CashIn { get; set; }
        public string ConvertedAccountValueAtMkt { get; set; }
        public string Credit { get; set; }
        public string CurrencyConversionRate { get; set; }
        public string DeliveryMargin { get; set; }
        public string ExchangeClearinigFee { get; set; }
        public string ExchangeDeliveryMargin { get; set; }
        public string ExchangeMargin { get; set; }
        public string ExerciseIncome { get; set; }
        public string IncomeBalance { get; set; }
        public string InitialMarginRequirement { get; set; }
        public string Interest { get; set; }
        public string InterestBase { get; set; }
        public string LoginID { get; set; }
        public string MaintenanceMarginRequirement { get; set; }
        public string MarginDeficit { get; set; }
        public string Mortgage { get; set; }
        public string NetPL { get; set; }
        public string OpenTradeEquity { get; set; }
        public string OptionNetMarketValue { get; set; }
        public string PreCredit { get; set; }
        public string PreDeposit { get; set; }
        public string PreMargin { get; set; }
        public string PreMortgage { get; set; }
        public string ReserveBalance { get; set; }
        public DateTime TransactionTimeUTC { get; set; }
        public string UserName { get; set; }
        public string WithdrawQuota { get; set; }
    }

    public class LockReportData
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string ActionType { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string ExchangeID { get; set; }
        public string ExchangeInstID { get; set; }
        public string ExecResult { get; set; }
        public string InsertDate { get; set; }
        public string InsertTime { get; set; }
        public bool IsLast { get; set; }
        public string LockStatus { get; set; }
        public string LoginID { get; set; }
        public string OrderID { get; set; }
        public string StatusMsg { get; set; }
        public string Symbol { get; set; }
        public string UpdateTime { get; set; }
        public string UserName { get; set; }
        public string Volume { get; set; }
        public string ToAccountKey()
        {
            // This record keeps the account id in Account rather than AccountID, with an empty
            // exchange slot as in BalanceMargin.
            return string.Format(PuzzleConstant.AccountKeyFormat, string.Empty, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }
    }

    public class CombReportData
    {
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public string CombSide { get; set; }
        public string ExecType { get; set; }
        public string FilledID { get; set; }
        public decimal FilledQuantity { get; set; }
        public string FilledTime { get; set; }
        public string InsertTime { get; set; }
        public bool IsLast { get; set; }
        public string OptCombCode { get; set; }
        public string OptCombID { get; set; }
        public string OrderID { get; set; }
        public decimal Quantity { get; set; }
        public string SpreadType { get; set; }
        public string SpreadTypeString { get; set; }
        public string StatusMsg { get; set; }
        public string Symbol { get; set; }
        public string ToAccountKey()
        {
            // Empty exchange slot, so this key takes the same form as the margin and lock report
            // keys for one broker and account.
            return string.Format(PuzzleConstant.AccountKeyFormat, string.Empty, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }
    }

    public class ClosedPositionData
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public long ClosePrice { get; set; }
        public string ClosePriceString { get; set; }
        public decimal CloseProfitByDate { get; set; }
        public string CloseProfitByDateString { get; set; }
        public decimal CloseProfitByTrade { get; set; }
        public string CloseProfitByTradeString { get; set; }
        public int CloseVolume { get; set; }
        /// <summary>
        /// Nested records of the same type. The list starts empty, so a summary with no details has
        /// a count of zero rather than null.
        /// </summary>
        public List<ClosedPositionData> DetailList { get; set; } = new List<ClosedPositionData>();
        public string Exchange { get; set; }
        public decimal Fee { get; set; }
        public string FeeString { get; set; }
        public string Index { get; set; }
        public bool IsLast { get; set; }
        public long LongAvgPrice { get; set; }
        public string LongAvgPriceString { get; set; }
        public int LongLots { get; set; }
        public string OpenDate { get; set; }
        public long OpenPrice { get; set; }
        public string OpenPriceString { get; set; }
        public string OrderID { get; set; }
        public string OrgOrderID { get; set; }
        public string SetPRIADJ { get; set; }
        public long ShortAvgPrice { get; set; }
        public string ShortAvgPriceString { get; set; }
        public int ShortLots { get; set; }
        public int Side { get; set; }
        public string Symbol { get; set; }
        public decimal Tax { get; set; }
        public string TaxString { get; set; }
        public string TransactDate { get; set; }
        public string ToAccountKey()
        {
            // The only record here that puts its Exchange into the account key. For example, with
            // Exchange "X" its key differs from the one BalanceMargin builds for the same broker
            // and account; the two match only when Exchange is empty.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            // The channel key omits Exchange, so every closed position of one broker and account
            // shares a channel whatever its exchange.
            return string.Format("{0}-{1}", BrokerID, Account);
        }
    }

    public class ExerciseData
    {
        public string Account { get; set; }
        public string ActionTypeString { get; set; }
        public string BrokerID { get; set; }
        public string CancelTime { get; set; }
        public string CloseFlagString { get; set; }
        public string ExecOrderSysID { get; set; }
        public string ExecResult { get; set; }
        public string ExecStatusString { get; set; }
        public string HedgeFlagString { get; set; }
        public string InsertDate { get; set; }
        public string InsertTime { get; set; }
        public bool IsLast { get; set; }
        public string OffsetFlagString { get; set; }
        public string PosiDirectionString { get; set; }
        public string ReservePositionFlagString { get; set; }
        public string SelfCloseFlagString { get; set; }
        public string SettlementID { get; set; }
        public string SpreadTypeString { get; set; }
        public string StatusMsg { get; set; }
        public string Symbol { get; set; }
        public string Volume { get; set; }
        public string ToAccountKey()
        {
            // Empty exchange slot, as in the other report records.
            return string.Format(PuzzleConstant.AccountKeyFormat, string.Empty, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }
        public string AccountName { get; set; }
        public string ActionType { get; set; }
        public string BrokerName { get; set; }
        public string CancelString { get; set; }
        public string CloseFlag { get; set; }
        public string ExchangeID { get; set; }
        public string ExchangeInstID { get; set; }
        public string ExecStatus { get; set; }
        public string HedgeFlag { get; set; }
        public string IsOffset { get; set; }
        public string LoginID { get; set; }
        public string OffsetFlag { get; set; }
        public string PosiDirection { get; set; }
        public string Product { get; set; }
        public string RequestID { get; set; }
        public string ReservePositionFlag { get; set; }
        public string SelfCloseFlag { get; set; }
        public string SelfCloseRef { get; set; }
        public string SetPRIADJ { get; set; }
        public string SpreadType { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string TradingDay { get; set; }
        public string Underlying { get; set; }
        public string UpdateTime { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// A named set of accounts and product symbols from the portfolio file; the section
    /// ALLSection stands for every account.
    /// </summary>
    public class Portfolio
    {
        /// <summary>
        /// Name used for the portfolio that stands for every account.
        /// </summary>
        public const string ALLSection = "ALL";

        /// <summary>
        /// With no arguments, both names are ALLSection and both lists are new and empty.
        /// </summary>
        public Portfolio() : this(ALLSection, ALLSection, new List<TradingAccount>(), new List<string>())
        {
        }

        public Portfolio(string name, string chineseName, List<TradingAccount> accounts, List<string> symbols)
        {
            Name = name;
            ChineseName = chineseName;
            // The lists are stored as passed, not copied, so a caller that keeps and changes them
            // changes the portfolio too. The private setters fix the references, but not the
            // contents.
            Accounts = accounts;
            Symbols = symbols;
        }

        public string Name { get; private set; }
        public string ChineseName { get; private set; }
        public List<TradingAccount> Accounts { get; private set; }
        public List<string> Symbols { get; private set; }
    }

    public class SpreadOrderData
    {
        public string AccountA { get; set; }
        public string AccountB { get; set; }
        public string AccountC { get; set; }
        public string AccountD { get; set; }
        public string AccountE { get; set; }
        public string AccountId { get; set; }
        public BSType BSType { get; set; }
        public string BrokerA { get; set; }
        public string BrokerB { get; set; }
        public string BrokerC { get; set; }
        public string BrokerD { get; set; }
        public string BrokerE { get; set; }
        public string BrokerId { get; set; }
        public int ChaseTimes { get; set; }
        public int Consecutive { get; set; }
        public string EndTime { get; set; }
        public string ExtCommands { get; set; }
        public string GroupID { get; set; }
        public int GroupType { get; set; }
        public int MaxOrderQty { get; set; }
        public decimal OCOsDownTicks { get; set; }
        public int OCOsTime { get; set; }
        public decimal OCOsUpTicks { get; set; }
        public decimal OrderAction { get; set; }
        public int OrderInterval { get; set; }
        public int OrderQty { get; set; }
        public string Price { get; set; }
        public string ReportID { get; set; }
        public string SpreadGuid { get; set; }
        public string StartTime { get; set; }
        public decimal StopLoss { get; set; }
        public decimal Strategy { get; set; }
        public string Symbol { get; set; }
        public decimal TakeProfit { get; set; }
        public decimal TrailingAmount { get; set; }
        public decimal TransferBasis { get; set; }
        public int TransferPosType { get; set; }
        public Newtonsoft.Json.Linq.JToken UserKey1 { get; set; }
        public Newtonsoft.Json.Linq.JToken UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        /// <summary>
        /// Starts as an empty dictionary so SetExtraStr can write to it at once.
        /// </summary>
        public Dictionary<string, string> dict_ExtraStr { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Sets one extra field the spread order carries to the core.
        /// </summary>
        public void SetExtraStr(string key, string value)
        {
            // The indexer adds a new key or overwrites an existing one, so setting the same key
            // twice keeps the last value. A null key throws ArgumentNullException.
            dict_ExtraStr[key] = value;
        }

        public string ToChannelKey()
        {
            // Symbol-broker-account with no exchange. For example, "S1", "B1" and "A9" give
            // "S1-B1-A9". This differs from OrderData, which goes through ChannelKeyFormat and
            // also passes Exchange.
            return string.Format("{0}-{1}-{2}", Symbol, BrokerId, AccountId);
        }
    }
}
