/*
 * Builds the localized row labels and classifies a row name as a PNL row, a greeks row or a
 * simulation row. Each label is composed once at type initialization from localized strings and
 * fixed parts. Greek labels carry the "$" mask, and Gamma, Vanna and Speed also get a leading
 * "1%". The static constructor fills two lookup sets with the plain labels and with the same
 * labels prefixed by SimsHeader. IsPNL and IsGreeks answer by exact set lookup, and IsSims by a
 * prefix test.
 */
using System.Collections.Generic;

namespace PositionAnalyzerPortfolio.Model
{
    internal static class RowName
    {
        /// <summary>
        /// Static initializers run in textual order, so this must stay above the greek labels that
        /// concatenate it. Moved below them, it would still be null there and the labels would lose
        /// the mask.
        /// </summary>
        public static string ROWNAME_GREEKS_MASK { get; } = "$";
        /// <summary>
        /// Prefix that marks simulation rows; every set entry is added once bare and once with this
        /// prefix.
        /// </summary>
        public static readonly string SimsHeader = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.Sims");

        /// <summary>
        /// The default string comparer is ordinal, so lookups are exact and case-sensitive; labels
        /// that localize to the same text collapse into one entry.
        /// </summary>
        private static readonly HashSet<string> pnlNameSet = new HashSet<string>();
        private static readonly HashSet<string> greeksNameSet = new HashSet<string>();
        private static bool isGreeksRenderVolShock = false;

        /// <summary>
        /// The localized text is read once, when the type is initialized; these values do not
        /// change afterward.
        /// </summary>
        public static string ROW_UNDERLYING { get; } = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.Underlying");
        public static string ROW_PRICEPERCENT { get; } = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.PricePercent");
        public static string ROW_CURRENT_PNL { get; } = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.CurrentPNL");
        public static string ROW_FORWARD_PNL { get; } = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.ForwardPNL");
        /// <summary>
        /// The localized CurrentPNL text followed directly by the VolShockUp text, with no
        /// separator between them.
        /// </summary>
        public static string ROW_VOL_SHOCK_UP_PNL { get; } = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.CurrentPNL") + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_VOL_SHOCK_DOWN_PNL { get; } = PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.CurrentPNL") + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        /// <summary>
        /// Vol-shock variants append the localized shock text to the bare greek label, for example
        /// "$Delta" followed by the VolShockUp text.
        /// </summary>
        public static string ROW_VOL_SHOCK_UP_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta";
        public static string ROW_VOL_SHOCK_DOWN_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        /// <summary>
        /// Evaluates to "1%$Gamma"; its simulation form is SimsHeader followed by that text.
        /// </summary>
        public static string ROW_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma";
        public static string ROW_VOL_SHOCK_DOWN_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta";
        public static string ROW_VOL_SHOCK_DOWN_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega";
        public static string ROW_VOL_SHOCK_DOWN_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho";
        public static string ROW_VOL_SHOCK_DOWN_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_VANNA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Vanna" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_VANNA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Vanna";
        public static string ROW_VOL_SHOCK_DOWN_VANNA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Vanna" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_SPEED { get; } = "1%" + ROWNAME_GREEKS_MASK + "Speed" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockUp");
        public static string ROW_SPEED { get; } = "1%" + ROWNAME_GREEKS_MASK + "Speed";
        public static string ROW_VOL_SHOCK_DOWN_SPEED { get; } = "1%" + ROWNAME_GREEKS_MASK + "Speed" + PositionAnalyzerPortfolioModule.LanguageSupport.GetString("PositionAnalyzerPortfolio.VolShockDown");

        /// <summary>
        /// Runs once, after every initializer above, so all labels are already composed when the
        /// sets are filled.
        /// </summary>
        static RowName()
        {
            // The four PNL labels and seven greek labels go in bare first, then again below with
            // the SimsHeader prefix.
            pnlNameSet.Add(ROW_CURRENT_PNL);
            pnlNameSet.Add(ROW_FORWARD_PNL);
            pnlNameSet.Add(ROW_VOL_SHOCK_UP_PNL);
            pnlNameSet.Add(ROW_VOL_SHOCK_DOWN_PNL);
            greeksNameSet.Add(ROW_DELTA);
            greeksNameSet.Add(ROW_GAMMA);
            greeksNameSet.Add(ROW_THETA);
            greeksNameSet.Add(ROW_VEGA);
            greeksNameSet.Add(ROW_RHO);
            greeksNameSet.Add(ROW_VANNA);
            greeksNameSet.Add(ROW_SPEED);

            pnlNameSet.Add(SimsHeader + ROW_CURRENT_PNL);
            pnlNameSet.Add(SimsHeader + ROW_FORWARD_PNL);
            pnlNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_PNL);
            pnlNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_PNL);
            greeksNameSet.Add(SimsHeader + ROW_DELTA);
            greeksNameSet.Add(SimsHeader + ROW_GAMMA);
            greeksNameSet.Add(SimsHeader + ROW_THETA);
            greeksNameSet.Add(SimsHeader + ROW_VEGA);
            greeksNameSet.Add(SimsHeader + ROW_RHO);
            greeksNameSet.Add(SimsHeader + ROW_VANNA);
            greeksNameSet.Add(SimsHeader + ROW_SPEED);

            if (isGreeksRenderVolShock)
            {
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_DELTA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_DELTA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_GAMMA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_GAMMA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_THETA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_THETA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_VEGA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_VEGA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_RHO);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_RHO);
                
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_DELTA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_DELTA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_GAMMA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_GAMMA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_THETA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_THETA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_VEGA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_VEGA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_RHO);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_RHO);
            }
        }

        /// <summary>
        /// True only for the four PNL labels and their SimsHeader forms; a null name gives false.
        /// </summary>
        public static bool IsPNL(string name)
        {
            return pnlNameSet.Contains(name);
        }

        /// <summary>
        /// Exact-text lookup, so a label with any added suffix or spacing matches only if that
        /// exact text was added to the set.
        /// </summary>
        public static bool IsGreeks(string name)
        {
            return greeksNameSet.Contains(name);
        }

        /// <summary>
        /// string.StartsWith(string) compares using the current culture; a null rowName throws
        /// NullReferenceException.
        /// </summary>
        internal static bool IsSims(string rowName)
        {
            return rowName.StartsWith(SimsHeader);
        }
    }
}
