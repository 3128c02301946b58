/*
 * Static helpers used across the module. They cover resource and dictionary lookups, splitting
 * TCore symbol strings into their parts, converting date and time integers into local times,
 * copying product fields by property name through reflection, and formatting values by tick size.
 * Several helpers read external state: the main window's resources, instrument info from TCoreAPI
 * and the server clock from the module's global settings. Most helpers return a fallback instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using TCoreAPI;
using VolCurveManager.Enums;
using VolCurveManager.Models;

namespace VolCurveManager.Utilities
{
    /// <summary>
    /// 放主程式中會大量重複使用的共用方法
    /// </summary>
    internal static class GlobalFunction
    {
        /// <summary>
        /// 檢查指定的日期是否為節假日
        /// </summary>
        private static Dictionary<string, bool> m_bIsHoliday { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// 取得資源
        /// </summary>
        /// <param name="strName"></param>
        public static object GetResource(string strName)
        {
            try
            {
                // FindResource throws when the key is missing, and MainWindow can be null. Both
                // cases end in the catch and return null, and LegendTypeToString treats null as
                // "use the enum name".
                return Application.Current.MainWindow.FindResource(strName);
            }
            catch (System.Exception) { }

            return null;
        }

        /// <summary>
        /// 取得字典型別中的值， 如果字典型別中不存在該 Key 則使用輸入的預設值
        /// </summary>
        /// <param name="mapSetting">來源字典</param>
        /// <param name="strKey">欲取得的 Key</param>
        /// <param name="strDefault">預設值</param>
        public static string GetSafeMapData(this Dictionary<string, string> mapSetting, string strKey, string strDefault = "")
        {
            // This is an extension method. A null dictionary or a null key still throws. Only a
            // missing key falls back to the default.
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }

            return strDefault;
        }
        /// <summary>
        /// 解析 TCore 的商品代碼，注意：不會進行檢查，不保證後續步驟會正常（請保證是 TCore 的商品代碼），處理完的資訊會放在 TCoreSymbolInfo 中
        /// </summary>
        /// <param name="strSymbol">TCore 的商品代碼</param>
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            // Null or empty input returns null, so callers must check for null before using the
            // result.
            if (string.IsNullOrEmpty(strSymbol))
            {
                return null;
            }

            TCoreSymbolInfo objSymbolInfo = new TCoreSymbolInfo();
            objSymbolInfo.Symbol = strSymbol;

            // Part 0 ("TC") is skipped. For "TC.O.EX.VAR.202406.C.17500", this gives Type "O",
            // Exchange "EX", Variety "VAR", Month "202406" and CallPut "C". Symbols with fewer
            // parts leave the later fields null.
            var arrSymbol = strSymbol.Split('.');
            if (arrSymbol.Length > 1)
            {
                objSymbolInfo.Type = arrSymbol[1];
            }
            if (arrSymbol.Length > 2)
            {
                objSymbolInfo.Exchange = arrSymbol[2];
            }
            if (arrSymbol.Length > 3)
            {
                objSymbolInfo.Variety = arrSymbol[3];
            }
            if (arrSymbol.Length > 4)
            {
                objSymbolInfo.Month = arrSymbol[4];
            }

            // Appends the price-adjustment suffix to the month, except for SSE and SZSE. This
            // suffix is applied only when the month part is present.
            var adjstring = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", strSymbol);
            // The instrument info is queried for every symbol parsed, even symbols with no month.
            if (!string.IsNullOrEmpty(adjstring))
            {
                var endchar = "";
                var symbolsplite = strSymbol.Split('.');
                if (symbolsplite.Length > 2)
                {
                    endchar = symbolsplite[2];
                }
                // IsStockSplit uses the opposite exchange test: SSE and SZSE count as split
                // products and do not get the suffix here.
                if (endchar != "SSE" && endchar != "SZSE" && arrSymbol.Length > 4)
                {
                    objSymbolInfo.Month = arrSymbol[4] + adjstring;
                }
            }


            if (arrSymbol.Length > 5)
            {
                objSymbolInfo.CallPut = arrSymbol[5];
            }

            if (arrSymbol.Length > 6)
            {
                // The strike is cut from the original string, not from arrSymbol[6], so a strike
                // that contains a dot stays whole. For "...C.17500.5", the search finds
                // ".C.17500", adds 3 to skip ".C." and takes "17500.5".
                int indexOfStr = strSymbol.IndexOf(".C." + arrSymbol[6]);
                if (indexOfStr == -1)
                {
                    indexOfStr = strSymbol.IndexOf(".P." + arrSymbol[6]);
                }
                indexOfStr += 3;
                objSymbolInfo.Strike = strSymbol.Substring(indexOfStr);
            }

            return objSymbolInfo;
        }

        /// <summary>
        /// 取得當地時間
        /// </summary>
        /// <param name="iDate">遠端日期</param>
        /// <param name="iTime">遠端時間</param>
        /// <param name="objDateTime">輸出的時間</param>
        /// <returns>是否有解析成功</returns>
        public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                // When both date and time are zero, nothing is converted: the function returns
                // false and gives the current server time.
                if (iDate != 0 || iTime != 0)
                {
                    string strDate = iDate.ToString();
                    string strTime = "";
                    // For example, 20240315 becomes "2024/03/15". A date with fewer than 8 digits
                    // is passed to DateTime.Parse without slashes, and a parse failure ends in the
                    // fallback below.
                    if (strDate.Length >= 8)
                    {
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                    }
                    // The time is an hhmmss integer, for example 93005 becomes "09:30:05". The
                    // result is treated as UTC and then converted to the machine's local zone.
                    strTime = string.Format("{0:00}:{1:00}:{2:00}", iTime / 10000 % 100, iTime / 100 % 100, iTime % 100);
                    DateTime objTime = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);
                    objDateTime = objTime.ToLocalTime();
                    return true;
                }
            }
            catch (System.Exception) { }

            objDateTime = GetTimeNow();
            return false;
        }

        /// <summary>
        /// 檢查商品是否為股票分割商品
        /// </summary>
        /// <param name="strSymbol">商品代碼</param>
        public static bool IsStockSplit(string strSymbol)
        {
            // This is true only when the instrument has a price-adjustment string and the exchange
            // part is SSE or SZSE. Any other exchange returns false, even with an adjustment.
            var instrumentinfo = TCoreAPI.Util.GetInstrumentInfo(strSymbol);
            var adjstring = instrumentinfo.SetPRIADJ;
            var arrSymbol = strSymbol.Split('.');
            var endchar = "";
            if (arrSymbol.Length > 2)
            {
                endchar = arrSymbol[2];
            }
            if (adjstring != "")
            {
                if (endchar == "SSE" || endchar == "SZSE")
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 轉換月份
        /// </summary>
        /// <param name="strMonth">月份，格式：YM20212</param>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            if (string.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
            {
                return "";
            }

            // The first two characters are dropped, for example "YM20212" becomes "20212". Input
            // of exactly two characters gives "".
            return strMonth.Substring(2, strMonth.Length - 2);
        }

        /// <summary>
        /// 更改產品資訊
        /// </summary>
        /// <param name="objSource">目標的產品資訊</param>
        /// <param name="strKey">欲更改的Key名稱</param>
        /// <param name="strValue">欲更改的值</param>
        public static void SetProductData(object objSource, string strKey, string strValue)
        {
            try
            {
                // Properties are looked up by name, so an unknown key does nothing. A property
                // that does not take a string makes SetValue throw, and that exception is
                // swallowed.
                objSource.GetType().GetProperty(strKey)?.SetValue(objSource, strValue);
            }
            catch { }
        }

        /// <summary>
        /// 複製產品資訊
        /// </summary>
        /// <param name="objDestination">收到的產品資訊</param>
        /// <param name="objSource">送出的產品資訊</param>
        public static void CopyProductData(object objDestination, object objSource)
        {
            // Only the names listed below are copied. The *Changed and *PercentageChanged fields
            // and FitType are not, so a new field on ProductBase has to be added here to be
            // copied. Names missing from either object are skipped.
            CopyPropertyData(objDestination, objSource, "Price");
            CopyPropertyData(objDestination, objSource, "IV");
            CopyPropertyData(objDestination, objSource, "PSkw");
            CopyPropertyData(objDestination, objSource, "CSkw");
            CopyPropertyData(objDestination, objSource, "Spd");
            CopyPropertyData(objDestination, objSource, "SpdPercent");
            CopyPropertyData(objDestination, objSource, "SpdChangedType");
            CopyPropertyData(objDestination, objSource, "Days");
            CopyPropertyData(objDestination, objSource, "ATV");
            CopyPropertyData(objDestination, objSource, "CIV25");
            CopyPropertyData(objDestination, objSource, "PIV25");
            CopyPropertyData(objDestination, objSource, "CIV10");
            CopyPropertyData(objDestination, objSource, "PIV10");
            CopyPropertyData(objDestination, objSource, "FIV");
            CopyPropertyData(objDestination, objSource, "FCIV25");
            CopyPropertyData(objDestination, objSource, "FPIV25");
            CopyPropertyData(objDestination, objSource, "CTail");
            CopyPropertyData(objDestination, objSource, "PTail");
            CopyPropertyData(objDestination, objSource, "Straddle");
            CopyPropertyData(objDestination, objSource, "HV5");
            CopyPropertyData(objDestination, objSource, "HV10");
            CopyPropertyData(objDestination, objSource, "HV20");
            CopyPropertyData(objDestination, objSource, "HV30");
            CopyPropertyData(objDestination, objSource, "HV40");
            CopyPropertyData(objDestination, objSource, "HV60");
            CopyPropertyData(objDestination, objSource, "HV80");
            CopyPropertyData(objDestination, objSource, "HV90");
            CopyPropertyData(objDestination, objSource, "HV120");
            CopyPropertyData(objDestination, objSource, "HV180");
            CopyPropertyData(objDestination, objSource, "HV245");
            CopyPropertyData(objDestination, objSource, "TDate");
            CopyPropertyData(objDestination, objSource, "TDTime");
            CopyPropertyData(objDestination, objSource, "DTime");
            CopyPropertyData(objDestination, objSource, "HV5_EWMA");
            CopyPropertyData(objDestination, objSource, "HV10_EWMA");
            CopyPropertyData(objDestination, objSource, "HV20_EWMA");
            CopyPropertyData(objDestination, objSource, "HV30_EWMA");
            CopyPropertyData(objDestination, objSource, "HV40_EWMA");
            CopyPropertyData(objDestination, objSource, "HV60_EWMA");
            CopyPropertyData(objDestination, objSource, "HV80_EWMA");
            CopyPropertyData(objDestination, objSource, "HV90_EWMA");
            CopyPropertyData(objDestination, objSource, "HV120_EWMA");
            CopyPropertyData(objDestination, objSource, "HV180_EWMA");
            CopyPropertyData(objDestination, objSource, "HV245_EWMA");
            CopyPropertyData(objDestination, objSource, "HV5_YZ");
            CopyPropertyData(objDestination, objSource, "HV10_YZ");
            CopyPropertyData(objDestination, objSource, "HV20_YZ");
            CopyPropertyData(objDestination, objSource, "HV30_YZ");
            CopyPropertyData(objDestination, objSource, "HV40_YZ");
            CopyPropertyData(objDestination, objSource, "HV60_YZ");
            CopyPropertyData(objDestination, objSource, "HV80_YZ");
            CopyPropertyData(objDestination, objSource, "HV90_YZ");
            CopyPropertyData(objDestination, objSource, "HV120_YZ");
            CopyPropertyData(objDestination, objSource, "HV180_YZ");
            CopyPropertyData(objDestination, objSource, "HV245_YZ");
        }

        /// <summary>
        /// 複製屬性的資料
        /// </summary>
        /// <param name="objDestination">目標位置</param>
        /// <param name="objSource">來源位置</param>
        /// <param name="strPropertyName">屬性名稱</param>
        private static void CopyPropertyData(object objDestination, object objSource, string strPropertyName)
        {
            Type destinationType = objDestination.GetType();
            Type sourceType = objSource.GetType();

            // 取得屬性資訊
            PropertyInfo destinationProperty = destinationType.GetProperty(strPropertyName);
            PropertyInfo sourceProperty = sourceType.GetProperty(strPropertyName);

            // A property missing on either side is skipped. A type mismatch between the two
            // properties makes SetValue throw, and that exception reaches the caller.
            if (destinationProperty != null && sourceProperty != null)
            {
                // 設定屬性值
                destinationProperty.SetValue(objDestination, sourceProperty.GetValue(objSource));
            }
        }

        /// <summary>
        /// 將項目類型轉換為字串
        /// </summary>
        /// <param name="enumType">項目類型</param>
        public static string LegendTypeToString(Legend enumType)
        {
            object objText = null;
            switch (enumType)
            {
                case Legend.Settle:
                    objText = GetResource("VolCurveManager.Settle");
                    break;
                case Legend.YCloseImpVol:
                    objText = GetResource("VolCurveManager.YCloseIV");
                    break;
                case Legend.Historical:
                    objText = GetResource("VolCurveManager.Historical");
                    break;
                case Legend.User:
                    objText = GetResource("VolCurveManager.User");
                    break;
            }

            // Enum values without a case, and resources that are missing, fall back to the enum
            // member's name.
            if (objText == null)
            {
                return enumType.ToString();
            }

            // A resource that exists but is not a string gives null here, not the enum name.
            return objText as string;
        }
        /// <summary>
        /// 根據 TickSize 來轉換數值
        /// </summary>
        /// <param name="dValue">數值</param>
        /// <param name="dTickSize"> TickSize </param>
        public static string ConvertValueByTickSize(decimal dValue, decimal dTickSize)
        {
            // The decimal places come from the tick size's text. 0.05 splits into "0" and "05",
            // giving "f2", so 3.1 is shown as "3.10". A whole-number tick gives "f0". Because
            // decimal keeps trailing zeros, 0.50m also gives 2 places.
            string[] strTickSize = dTickSize.ToString().Split('.');
            int iCount = 0;
            if (strTickSize.Length > 1)
            {
                iCount = strTickSize[1].Length;
            }

            return dValue.ToString(string.Format("f{0}", iCount));
        }

        /// <summary>
        /// 根據RawSymbol計算USymbol
        /// </summary>
        /// <param name="strSymbolF">RawSymbol</param>
        public static string GetUSymbol(string strSymbolF, string strUnderlying)
        {
            // When the underlying is a "TC.S." symbol, the raw symbol is returned unchanged.
            if (strUnderlying.Contains("TC.S."))
            {
                return strSymbolF;
            }

            if (strSymbolF.IndexOf("U_") == -1)
            {
                // "U_" is inserted at position 5, right after "TC.X.". For example, "TC.F.EX.VAR"
                // becomes "TC.F.U_EX.VAR". A symbol shorter than 5 characters makes Insert throw.
                strSymbolF = strSymbolF.Insert(5, "U_");
                return strSymbolF;
            }
            return strSymbolF;
        }

        /// <summary>
        /// 取得現在的時間
        /// </summary>
        public static DateTime GetTimeNow()
        {
            string strDate = VolCurveManagerModule.m_objIGobalSetting.GetServerDate();
            string strTime = VolCurveManagerModule.m_objIGobalSetting.GetServerTime();
            // The server date must be a yyyyMMdd string of at least 8 characters. Unlike
            // GetLocalTime, no time-zone conversion is applied.
            return DateTime.Parse(strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2) + " " + strTime);
        }
    }
}
