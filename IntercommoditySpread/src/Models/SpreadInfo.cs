namespace IntercommoditySpread.Models
{
    /// <summary>
    /// The legs (A..E) and operators (Op1..Op4) of a spread formula, read from the formula items
    /// by IntercommoditySpreadViewModel.GetFormulaItemsSpreadInfo.
    /// </summary>
    public class SpreadInfo
    {
        public bool CalculateAfterPercentage { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string SymbolC { get; set; }
        public string SymbolD { get; set; }
        public string SymbolE { get; set; }
        public string Op1 { get; set; }
        public string Op2 { get; set; }
        public string Op3 { get; set; }
        public string Op4 { get; set; }
    }
}
