/*
 * Builds localized row labels and sorts a row name into PnL, PnL-by-trade, Greeks or simulated.
 * Labels are read from the language support once, at type initialization, so they keep the
 * language loaded when RowName is first used. The static constructor registers page 0, and
 * CreateNewSimPage registers each later page's names in three lookup sets. IsPNL, IsPNLByTrade and
 * IsGreeks are exact set lookups, while IsSims checks only the SimsHeader prefix, so the category
 * checks return false for a page that was never registered.
 */
using System;
using System.Collections.Generic;

namespace PositionAnalyzer.Model
{
    internal static class RowName
    {
        #region static
        /// <summary>
        /// This is the prefix for simulated rows; every registered name also gets a twin that
        /// starts with this prefix.
        /// </summary>
        public static readonly string SimsHeader = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Sims");
        /// <summary>
        /// Static initializers run in the order they are written, so this must stay above the ROW_*
        /// labels that read it. Otherwise those labels would concatenate null and lose the "$".
        /// </summary>
        public static string ROWNAME_GREEKS_MASK { get; } = "$";
        /// <summary>
        /// These sets are filled only by CreateNewSimPage and only ever grow; HashSet.Add ignores
        /// duplicates, so registering a page twice changes nothing.
        /// </summary>
        private static readonly HashSet<string> pnlNameSet = new HashSet<string>();
        private static readonly HashSet<string> pnlByTradeNameSet = new HashSet<string>();
        private static readonly HashSet<string> greeksNameSet = new HashSet<string>();
        private static readonly bool isGreeksRenderVolShock = false; //暫定關閉特別情境
        #endregion

        #region Property
        /// <summary>
        /// Each label is fetched once; a later language change does not update these values.
        /// </summary>
        public static string ROW_UNDERLYING { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Underlying");
        public static string ROW_PRICEPERCENT { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.PricePercent");

        /// <summary>
        /// ROW_CURRENT_PNL takes its text from the Theory key, while the vol-shock PnL labels below
        /// use the CurrentPNL key plus a suffix.
        /// </summary>
        public static string ROW_CURRENT_PNL { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Theory");
        public static string ROW_FLOAT_PROFIT_BY_TRADE { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.TheoPnLByTrade");
        public static string ROW_FORWARD_PNL_BY_TRADE { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.ForwardPNLByTrade");
        public static string ROW_FORWARD_PNL { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.ForwardPNL");
        public static string ROW_VOL_SHOCK_UP_PNL { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.CurrentPNL") + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_VOL_SHOCK_DOWN_PNL { get; } = PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.CurrentPNL") + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");


        /// <summary>
        /// A Greek label is the mask, a fixed English name and, for shocked rows, a localized
        /// suffix. Gamma, Vanna and Speed also start with "1%", so ROW_GAMMA is "1%$Gamma".
        /// </summary>
        public static string ROW_VOL_SHOCK_UP_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta";
        public static string ROW_VOL_SHOCK_DOWN_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");

        public static string ROW_VOL_SHOCK_UP_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma";
        public static string ROW_VOL_SHOCK_DOWN_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");


        public static string ROW_VOL_SHOCK_UP_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta";
        public static string ROW_VOL_SHOCK_DOWN_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");


        public static string ROW_VOL_SHOCK_UP_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega";
        public static string ROW_VOL_SHOCK_DOWN_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");

        public static string ROW_VOL_SHOCK_UP_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho";
        public static string ROW_VOL_SHOCK_DOWN_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");


        public static string ROW_VOL_SHOCK_UP_VANNA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Vanna" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_VANNA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Vanna";
        public static string ROW_VOL_SHOCK_DOWN_VANNA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Vanna" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");

        public static string ROW_VOL_SHOCK_UP_SPEED { get; } = "1%" + ROWNAME_GREEKS_MASK + "Speed" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_SPEED { get; } = "1%" + ROWNAME_GREEKS_MASK + "Speed";

        public static string ROW_VOL_SHOCK_DOWN_SPEED { get; } = "1%" + ROWNAME_GREEKS_MASK + "Speed" + PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.VolShockDown");
        #endregion

        /// <summary>
        /// Page 0 is registered here so the unsuffixed names are recognized before any page is
        /// created. The field initializers have already run at this point, so the sets and labels
        /// exist.
        /// </summary>
        static RowName()
        {
            CreateNewSimPage(0);
        }

        #region public method
        /// <summary>
        /// Registers the classified names for one page by appending the page number as a plain
        /// suffix and adding each name both bare and with SimsHeader in front. For example, page 2
        /// adds ROW_DELTA + "2" and SimsHeader + ROW_DELTA + "2" to the Greeks set.
        /// </summary>
        public static void CreateNewSimPage(int iPage)
        {
            string sPageString;
            // Any nonzero page, including a negative one, is appended through ToString, so page 3
            // gives the suffix "3".
            if (iPage == 0) //為了相容舊rowName，預設第0頁不加頁面
                sPageString = string.Empty;
            else
                sPageString = iPage.ToString();

            // The two by-trade names go into both the PnL set and the by-trade set, so IsPNL also
            // returns true for them.
            pnlNameSet.Add(ROW_CURRENT_PNL + sPageString);
            pnlNameSet.Add(ROW_FLOAT_PROFIT_BY_TRADE + sPageString);
            pnlNameSet.Add(ROW_FORWARD_PNL + sPageString);
            pnlNameSet.Add(ROW_FORWARD_PNL_BY_TRADE + sPageString);
            pnlNameSet.Add(ROW_VOL_SHOCK_UP_PNL + sPageString);
            pnlNameSet.Add(ROW_VOL_SHOCK_DOWN_PNL + sPageString);

            greeksNameSet.Add(ROW_DELTA + sPageString);
            greeksNameSet.Add(ROW_GAMMA + sPageString);
            greeksNameSet.Add(ROW_THETA + sPageString);
            greeksNameSet.Add(ROW_VEGA + sPageString);
            greeksNameSet.Add(ROW_RHO + sPageString);

            pnlByTradeNameSet.Add(ROW_FLOAT_PROFIT_BY_TRADE + sPageString);
            pnlByTradeNameSet.Add(ROW_FORWARD_PNL_BY_TRADE + sPageString);

            // These simulated twins let one name pass both IsSims and a category check.
            pnlNameSet.Add(SimsHeader + ROW_CURRENT_PNL + sPageString);
            pnlNameSet.Add(SimsHeader + ROW_FLOAT_PROFIT_BY_TRADE + sPageString);
            pnlNameSet.Add(SimsHeader + ROW_FORWARD_PNL + sPageString);
            pnlNameSet.Add(SimsHeader + ROW_FORWARD_PNL_BY_TRADE + sPageString);
            pnlNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_PNL + sPageString);
            pnlNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_PNL + sPageString);

            greeksNameSet.Add(SimsHeader + ROW_DELTA + sPageString);
            greeksNameSet.Add(SimsHeader + ROW_GAMMA + sPageString);
            greeksNameSet.Add(SimsHeader + ROW_THETA + sPageString);
            greeksNameSet.Add(SimsHeader + ROW_VEGA + sPageString);
            greeksNameSet.Add(SimsHeader + ROW_RHO + sPageString);

            pnlByTradeNameSet.Add(SimsHeader + ROW_FLOAT_PROFIT_BY_TRADE + sPageString);
            pnlByTradeNameSet.Add(SimsHeader + ROW_FORWARD_PNL_BY_TRADE + sPageString);

            // Vol-shock Greek names are added only when isGreeksRenderVolShock is true; otherwise
            // IsGreeks returns false for names such as ROW_VOL_SHOCK_UP_DELTA.
            if (isGreeksRenderVolShock == true)
            {
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_DELTA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_DELTA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_GAMMA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_GAMMA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_THETA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_THETA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_VEGA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_VEGA + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_RHO + sPageString);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_RHO + sPageString);

                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_DELTA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_DELTA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_GAMMA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_GAMMA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_THETA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_THETA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_VEGA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_VEGA + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_RHO + sPageString);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_RHO + sPageString);
            }
        }


        /// <summary>
        /// The set uses an ordinal, case-sensitive match, so a different case, extra whitespace or
        /// an unregistered page suffix returns false.
        /// </summary>
        public static bool IsPNL(string name)
        {
            return pnlNameSet.Contains(name);
        }

        public static bool IsPNLByTrade(string name)
        {
            return pnlByTradeNameSet.Contains(name);
        }

        public static bool IsGreeks(string name)
        {
            return greeksNameSet.Contains(name);
        }

        /// <summary>
        /// This is a prefix test only, using the culture-sensitive StartsWith(string); a null
        /// rowName throws NullReferenceException.
        /// </summary>
        internal static bool IsSims(string rowName)
        {
            return rowName.StartsWith(SimsHeader);
        }
        #endregion
    }
}
