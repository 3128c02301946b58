/*
 * Parses dot-separated symbol strings that may carry a sim page prefix before a colon.
 */
using System.Linq;
using PositionAnalyzerPortfolio.DataStruct;

namespace PositionAnalyzerPortfolio.Utility
{
    internal static class GlobalFunction
    {
        public static TCoreSymbolInfo ParseTCoreSymbol(this string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
                return null;

            var tCoreSymbol = new TCoreSymbolInfo();
            // SimPage案件
            if (strSymbol.Contains(":"))
            {
                var strList = strSymbol.Split(':');
                // Only the last character before the first colon is read as the page, so "p3"
                // gives 3; the symbol is whatever follows the last colon.
                if (int.TryParse(strList[0].Last().ToString(), out var iSimPage))
                    tCoreSymbol.SimPage = iSimPage;
                strSymbol = strList.Last();
            }

            // Field 0 is skipped; the later fields fill Type, Exchange, Variety, Month and CallPut
            // in order, and missing ones are not assigned.
            var strArr = strSymbol.Split('.');
            if (strArr.Length > 1)
                tCoreSymbol.Type = strArr[1];
            if (strArr.Length > 2)
                tCoreSymbol.Exchange = strArr[2];
            if (strArr.Length > 3)
                tCoreSymbol.Variety = strArr[3];
            if (strArr.Length > 4)
                tCoreSymbol.Month = strArr[4];
            if (strArr.Length > 5)
                tCoreSymbol.CallPut = strArr[5];
            if (strArr.Length > 6)
            {
                // The strike is everything after the call/put marker, so dots inside it survive:
                // for "A.B.E.V.M.C.12.5", field 6 is "12" and Strike becomes "12.5".
                var iStrikeIndex = strSymbol.IndexOf(".C." + strArr[6]);
                if (iStrikeIndex == -1)
                    iStrikeIndex = strSymbol.IndexOf(".P." + strArr[6]);
                iStrikeIndex += 3;
                tCoreSymbol.Strike = strSymbol.Substring(iStrikeIndex);
            }

            return tCoreSymbol;
        }

        // SimPage案件
        public static bool ParsePageSymbol(string strPageSymbol, out string symbol, out int simPage)
        {
            var strList = strPageSymbol.Split(':');
            // Requires exactly one colon and a digit as the last character before it; otherwise
            // the outputs are empty and zero. An empty prefix, as in ":X", makes Last() throw.
            if (strList.Length == 2 && int.TryParse(strList[0].Last().ToString(), out var iSimPage))
            {
                symbol = strList[1];
                simPage = iSimPage;
                return true;
            }

            symbol = "";
            simPage = 0;
            return false;
        }
    }
}
