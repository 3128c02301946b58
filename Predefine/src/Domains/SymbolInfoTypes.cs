namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// What exchanges and products have in common as groups of a classification tree.
    /// </summary>
    public class ClassificationsGroupInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ClissifyName { get; set; }
    }

    public class FutureSymbolInfo : SymbolInfoBase
    {
        public string ContractID { get; set; }
        public bool IsIndex { get; set; }
        public string Month { get; set; }
    }

    public class SettlementSymbolInfo : SymbolInfoBase
    {
        public string Month { get; set; }

        /// <summary>
        /// The virtual contract (e.g. HOT) that stands for this one: its symbol has the month
        /// replaced by the virtual keyword, and SymbolInfo points back here.
        /// </summary>
        public VirtualSettlementSymbolInfo CreateVirtualSettlementSymbolInfo(string virtualString)
        {
            var info = new VirtualSettlementSymbolInfo();
            foreach (var p in typeof(SettlementSymbolInfo).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                if (p.CanRead && p.CanWrite) p.SetValue(info, p.GetValue(this));
            }
            int cut = Symbol == null ? -1 : Symbol.LastIndexOf('.');
            info.Symbol = (cut < 0 ? Symbol : Symbol.Substring(0, cut)) + "." + virtualString;
            info.SymbolInfo = this;
            return info;
        }
    }

    public class VirtualSettlementSymbolInfo : SettlementSymbolInfo
    {
        public SymbolInfoBase SymbolInfo { get; set; }
    }
}

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Greeks and P&amp;L of a position at one underlying price, as a greeks data provider computes it.
    /// </summary>
    public class PositionAnalyzerData
    {
        public decimal Charm { get; set; }
        public decimal CurrentPNL { get; set; }
        public decimal Delta { get; set; }
        public decimal ForwardPNL { get; set; }
        public decimal Gamma { get; set; }
        public decimal GapPercent { get; set; }
        public decimal Rho { get; set; }
        public decimal Speed { get; set; }
        public string Symbol { get; set; }
        public decimal Theory { get; set; }
        public decimal Theta { get; set; }
        public decimal UnderlyingPrice { get; set; }
        public decimal Vanna { get; set; }
        public decimal Vega { get; set; }
        public decimal Vomma { get; set; }
        public decimal Zomma { get; set; }
    }
}
