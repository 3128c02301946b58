namespace WebView2WidgetWrapper.Utils
{
    /// <summary>
    /// Symbol codes as the web pages know them (SS2 codes).
    /// </summary>
    public static class Symbol
    {
        /// <summary>
        /// The trading core's "Symbol.SS2" code wins: its first four dot segments replace those of the
        /// symbol (e.g. "TC.O.A.B.C.D" with "I.O.X.Y" gives "I.O.X.Y.C.D"). Without one, "TC.F." becomes
        /// "I.F.", "TC.O." becomes "I.O." and "TC.F2." becomes "I.F." with every "^" turned into ".";
        /// any other code stays as it is. These are the rules of OIList's web page widget (OIListCefView.SymbolReplace).
        /// </summary>
        public static string GetSS2Symbol(string symbol)
        {
            string ss2 = TCoreAPI.Util.GetSingleInstrumentInfo("Symbol.SS2", symbol);
            if (string.IsNullOrWhiteSpace(ss2))
            {
                if (symbol.StartsWith("TC.F.")) return symbol.Replace("TC.F.", "I.F.");
                if (symbol.StartsWith("TC.O.")) return symbol.Replace("TC.O.", "I.O.");
                if (symbol.StartsWith("TC.F2.")) return symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                return symbol;
            }
            string[] parts = symbol.Split('.');
            string[] ss2Parts = ss2.Split('.');
            for (int i = 0; i < 4; i++)
            {
                parts[i] = ss2Parts[i];
            }
            return string.Join(".", parts);
        }
    }
}
