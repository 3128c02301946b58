/*
 * Static helpers shared across the skew view: settings lookup, option symbol parsing, image
 * loading, color and number formatting, and strike selection. GetMiddlePriceIndex finds the strike
 * nearest a middle price in a list of symbols ordered by strike. ProcessStrikeCountSymbol then
 * collects a set number of strikes on each side of that index and asks IsStockSplit about each
 * one.
 */
using OptionSkew.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TCoreAPI;

namespace OptionSkew.Utilities
{
    internal static class GlobalFunction
    {
        /// <summary>
        /// Returns the stored value when strKey is present and strDefault otherwise; a null map
        /// throws.
        /// </summary>
        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            if (mapSetting.ContainsKey(strKey))
                return mapSetting[strKey];
            return strDefault;
        }

        public static bool IsStockSplit(string strSymbol)
        {
            // A symbol counts as split only when the lookup returns non-empty text other than
            // "MS".
            string strResult = Util.GetSingleInstrumentInfo("SetPRIADJ", strSymbol);
            if (!string.IsNullOrEmpty(strResult) && (strResult != "MS"))
                return true;
            return false;
        }

        public static double GetStrikePriceFromSymbol(string strSymbol)
        {
            int iIndex;
            // ".C." is tried first. The strike is everything after the three-character marker, so
            // a symbol ending ".C.105.5" yields 105.5. double.Parse throws if that text is not a
            // number.
            if (strSymbol.Contains(".C."))
                iIndex = strSymbol.IndexOf(".C.");
            else
                iIndex = strSymbol.IndexOf(".P.");
            iIndex += 3;
            return double.Parse(strSymbol.Substring(iIndex));
        }

        /// <summary>
        /// Expects arrData ordered by rising strike. It never sets bIsMatchPrice to false, so
        /// callers start it at false, and an empty list leaves both ref values untouched. With
        /// strikes 100, 105 and 110, a middle of 107 gives index 1 (105, the strike below) and 105
        /// gives index 1 with a match. A middle of 95 gives 0, and 120 gives Count / 2 = 1.
        /// </summary>
        public static void GetMiddlePriceIndex(List<string> arrData, decimal middlePrice, ref int iIndex, ref bool bIsMatchPrice)
        {
            if (arrData.Count == 0)
                return;
            for (int i = 0; i < arrData.Count; i++)
            {
                decimal price = (decimal)GlobalFunction.GetStrikePriceFromSymbol(arrData[i]);
                if (middlePrice < price)
                {
                    iIndex = i - 1 >= 0 ? i - 1 : i;
                    break;
                }
                else if (middlePrice == price)
                {
                    iIndex = i;
                    bIsMatchPrice = true;
                    break;
                }
                else
                {
                    // Kept while middlePrice is above each strike checked, so a price above every
                    // strike ends on the list's middle index.
                    iIndex = arrData.Count / 2;
                }
            }
        }

        /// <summary>
        /// 呼叫此function前,確保strImagePath為合法的url或是Pack Uri Scheme
        /// </summary>
        /// <param name="strImagePath"></param>
        /// <returns></returns>
        public static BitmapImage GetImageSouce(string strImagePath)
        {
            // A failure is logged through OptionSkewModule.WriteLog, and the BitmapImage is still
            // returned without a loaded source.
            BitmapImage bmp = new BitmapImage();
            try
            {
                //將bmp的set property call放在這, 畫面才會刷新
                bmp.BeginInit();
                bmp.UriSource = new Uri(strImagePath, UriKind.RelativeOrAbsolute);
                bmp.EndInit();
            }
            catch (Exception ex)
            {
                OptionSkewModule.WriteLog($"GetImageSouce():{ex}", false);
            }
            return bmp;
        }

        /// <summary>
        /// Adds the matched middle strike, then walks up to higher indices and down to lower ones.
        /// Each side stops after iSkewCount non-split symbols. Split symbols are added only when
        /// bIsDisplayStockSplit is set and never count toward the limit. Without a match, the
        /// downward walk starts at iMiddleIndex itself. Example: strikes 100, 105, 110, 115 with
        /// index 1 matched, a count of 2 and no splits give 105, 110, 115, 100.
        /// </summary>
        public static void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSource, int iMiddleIndex, bool bIsMatchPrice, int iSkewCount, bool bIsDisplayStockSplit)
        {
            int cntLimit = 0;
            if (bIsMatchPrice)
                arrSymbol.Add(arrSource[iMiddleIndex]);
            int iOffset = 1;
            while (iMiddleIndex + iOffset < arrSource.Count && cntLimit < iSkewCount)
            {
                string strFullName = arrSource[iMiddleIndex + iOffset];
                bool bIsStockSplit = IsStockSplit(strFullName);
                if (bIsDisplayStockSplit || !bIsStockSplit)
                    arrSymbol.Add(strFullName);
                if (!bIsStockSplit)
                    ++cntLimit;
                ++iOffset;
            }
            if (bIsMatchPrice)
                iOffset = 1;
            else
                iOffset = 0;
            cntLimit = 0;
            while (iMiddleIndex - iOffset >= 0 && cntLimit < iSkewCount)
            {
                string strFullName = arrSource[iMiddleIndex - iOffset];
                bool bIsSplit = IsStockSplit(strFullName);
                if (bIsDisplayStockSplit || !bIsSplit)
                    arrSymbol.Add(strFullName);
                if (!bIsSplit)
                    ++cntLimit;
                ++iOffset;
            }
        }

        /// <summary>
        /// Same walk, but the matched middle and the lower side come from arrSourcePut and the
        /// upper side from arrSourceCall. One iMiddleIndex is used for both lists, so they must
        /// line up by strike.
        /// </summary>
        public static void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSourceCall, List<string> arrSourcePut, int iMiddleIndex, bool bIsMatchPrice, int iSkewCount, bool bIsDisplayStockSplit)
        {
            int cntLimit = 0;
            if (bIsMatchPrice)
                arrSymbol.Add(arrSourcePut[iMiddleIndex]);
            int iOffset = 1;
            while (iMiddleIndex + iOffset < arrSourceCall.Count && cntLimit < iSkewCount)
            {
                string strFullName = arrSourceCall[iMiddleIndex + iOffset];
                bool bIsStockSplit = IsStockSplit(strFullName);
                if (bIsDisplayStockSplit || !bIsStockSplit)
                    arrSymbol.Add(strFullName);
                if (!bIsStockSplit)
                    ++cntLimit;
                ++iOffset;
            }

            if (bIsMatchPrice)
                iOffset = 1;
            else
                iOffset = 0;
            cntLimit = 0;
            while (iMiddleIndex - iOffset >= 0 && cntLimit < iSkewCount)
            {
                string strFullName = arrSourcePut[iMiddleIndex - iOffset];
                bool bIsSplit = IsStockSplit(strFullName);
                if (bIsDisplayStockSplit || !bIsSplit)
                    arrSymbol.Add(strFullName);
                if (!bIsSplit)
                    ++cntLimit;
                ++iOffset;
            }
        }

        /// <summary>
        /// Fills fields by position after splitting on '.', ignoring part 0. The strike is taken as
        /// all the text after ".C." or ".P.", so a decimal strike like 105.5, split into "105" and
        /// "5", is kept whole. Null or empty input returns null.
        /// </summary>
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
                return null;
            TCoreSymbolInfo objSymbol = new TCoreSymbolInfo();
            var arrSplit = strSymbol.Split('.');
            if (arrSplit.Length > 1)
                objSymbol.Type = arrSplit[1];
            if (arrSplit.Length > 2)
                objSymbol.Exchange = arrSplit[2];
            if (arrSplit.Length > 3)
                objSymbol.Variety = arrSplit[3];
            if (arrSplit.Length > 4)
                objSymbol.Month = arrSplit[4];
            if (arrSplit.Length > 5)
                objSymbol.CallPut = arrSplit[5];
            if (arrSplit.Length > 6)
            {
                int iPriceIndex = strSymbol.IndexOf($".C.{arrSplit[6]}");
                if (iPriceIndex == -1)
                    iPriceIndex = strSymbol.IndexOf($".P.{arrSplit[6]}");

                iPriceIndex += 3; //.C. or .P.
                objSymbol.Strike = strSymbol.Substring(iPriceIndex);
            }
            return objSymbol;
        }

        public static bool CheckVarietyIsTXWeek(string variety)
        {
            // Exact, case-sensitive match on TX1 through TX5 and MX1 through MX5; any other value,
            // including null, gives false.
            if (variety == "TX1" ||
                variety == "TX2" ||
                variety == "TX3" ||
                variety == "TX4" ||
                variety == "TX5")
            {
                return true;
            }
            if (variety == "MX1" ||
                variety == "MX2" ||
                variety == "MX3" ||
                variety == "MX4" ||
                variety == "MX5")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 0.2126 * R + 0.7152 * G + 0.0722 * B &lt; 0.45
        /// </summary>
        /// <param name="daBackground"></param>
        /// <returns></returns>
        public static Color CalculateForegroundColor(Color daBackground)
        {
            // ScR, ScG and ScB are the 0 to 1 float channels, and alpha is ignored. Pure red gives
            // 0.2126 and white text; pure green gives 0.7152 and black text.
            double luminance = 0.2126 * daBackground.ScR + 0.7152 * daBackground.ScG + 0.0722 * daBackground.ScB;
            return luminance < 0.45 ? Colors.White : Colors.Black;
        }

        /// <summary>
        /// 將數字依大小轉為 K / M / B 單位的縮寫字串
        /// </summary>
        /// <param name="num">輸入數值, NaN 顯示為 "-"</param>
        /// <returns></returns>
        internal static string FormatNumber(double num)
        {
            if (double.IsNaN(num)) { return "-"; }

            // Negative numbers fall through unabbreviated. 1,500,000 gives "1.5M", 1,000 gives
            // "1K" and 999 gives "999".
            if (num >= 1000000000) return (num / 1000000000.0).ToString("0.#") + "B";
            if (num >= 1000000) return (num / 1000000.0).ToString("0.#") + "M";
            if (num >= 1000) return (num / 1000.0).ToString("0.#") + "K";
            return num.ToString();
        }
    }
}
