using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// A product (class) of an exchange with its listed months and underlyings.
    /// </summary>
    public class ClassTypeInfo : ClassificationsGroupInfo
    {
        public ExchangeInfo ExchangeInfo { get; set; }
        public string HOT { get; set; }
        public string HOT2 { get; set; }
        public bool IsIndex { get; set; }
        public bool IsVirtual { get; set; }
        public string OriCode { get; set; }
        public Dictionary<string, SymbolInfoBase> SymbolInfoDictionary { get; set; } = new Dictionary<string, SymbolInfoBase>();
        public HashSet<SymbolInfoBase> SymbolInfoHashSet { get; set; } = new HashSet<SymbolInfoBase>();
        public SymbolType SymbolType { get; set; }
        public string TradableTime { get; set; }
        public string VirtualString { get; set; }
        public List<string> MonthList { get; set; } = new List<string>();
        public List<string> UnderlyingFList { get; set; } = new List<string>();
        public List<string> UnderlyingList { get; set; } = new List<string>();
        public List<string> StrikeList { get; set; } = new List<string>();

        /// <summary>
        /// The product's display name, or its code when it has none.
        /// </summary>
        public string GetDisplayClassType()
        {
            return string.IsNullOrEmpty(Name) ? Code : Name;
        }
    }

    /// <summary>
    /// Reference data of one symbol.
    /// </summary>
    public class SymbolInfoBase
    {
        public ClassTypeInfo ClassTypeInfo { get; set; }
        public ExchangeInfo ExchangeInfo { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Symbol { get; set; }
        public string SymbolName { get; set; }
        public SymbolType SymbolType { get; set; }
        public string Tag { get; set; }
        public decimal TickSize { get; set; }
        public string TradeSymbol { get; set; }
        /// <summary>
        /// The symbol-info service, set by the quote service when it starts.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; set; }

        /// <summary>
        /// Creates the symbol info of the given kind: an OptionSymbolInfo for options, a plain one otherwise.
        /// </summary>
        public static SymbolInfoBase CreateSymbolInfo(SymbolType symbolType)
        {
            SymbolInfoBase info = symbolType == SymbolType.Option ? new OptionSymbolInfo() : new SymbolInfoBase();
            info.SymbolType = symbolType;
            return info;
        }
    }

    /// <summary>
    /// One listed month of a product with its underlyings, as Utility.GetMixSymbolList builds it.
    /// </summary>
    public class MixSymbolInfo
    {
        public string MixSymbolPrefix { get; set; }
        public string Month { get; set; }
        public string Symbol { get; set; }
        public string Underlying { get; set; }
        public string UnderlyingF { get; set; }
        public MixSymbolInfo()
        {
        }

        public MixSymbolInfo(string underlying, string underlyingF, string symbol, string month)
        {
            Underlying = underlying;
            UnderlyingF = underlyingF;
            Symbol = symbol;
            Month = month;
        }
    }

    /// <summary>
    /// Reference data of an option symbol.
    /// </summary>
    /// <summary>An option is a settlement contract: its month is the settlement month (OptionChains reads it through that type).</summary>
    public class OptionSymbolInfo : SettlementSymbolInfo
    {
        public string Adj { get; set; }
        public CallPutTypeEnum CallPutType { get; set; }
        public string DisplayStrike { get; set; }
        public bool IsHot { get; set; }
        public string Strike { get; set; }
    }
}
