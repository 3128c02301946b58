/*
 * Splits a dot-separated symbol into a TCoreSymbolInfo and returns null for null or empty input.
 * Fields are filled by position, part 0 is skipped, and each field stays null when the symbol is
 * too short.
 */
using OptionsMatrix.DataStruct;
using System;

namespace OptionsMatrix.Tool
{
    public class GlobalFunction
    {
        /// <summary>
        /// 将TCoresymbol分开为STruct
        /// </summary>
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
            {
                return null;
            }
            TCoreSymbolInfo OptionInfo = new TCoreSymbolInfo();
            // Example: "a.F.X.Y.2403.C.2500" gives Type "F", Exchange "X", Variety "Y", Month
            // "2403", CallPut "C" and Strike "2500".
            string[] strsymbol = strSymbol.Split('.');
            if (strsymbol.Length > 1)
            {
                OptionInfo.Type = strsymbol[1];
            }
            if (strsymbol.Length > 2)
            {
                OptionInfo.Exchange = strsymbol[2];
            }
            if (strsymbol.Length > 3)
            {
                OptionInfo.Variety = strsymbol[3];
            }
            if (strsymbol.Length > 4)
            {
                OptionInfo.Month = strsymbol[4];
            }
            if (strsymbol.Length > 5)
            {
                OptionInfo.CallPut = strsymbol[5];
            }
            if (strsymbol.Length > 6)
            {
                int indexStrike = strSymbol.IndexOf(".C." + strsymbol[6]);
                if (indexStrike == -1)
                {
                    indexStrike = strSymbol.IndexOf(".P." + strsymbol[6]);
                }
                // Skips the three characters of ".C." or ".P." and takes the rest of the string,
                // so a dotted strike such as "25.5" stays whole; if neither pattern occurs, -1
                // becomes 2.
                indexStrike = indexStrike + 3;
                OptionInfo.Strike = strSymbol.Substring(indexStrike);

            }
            return OptionInfo;
        }

    }
}
