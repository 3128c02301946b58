using PositionAnalyzer.DataStruct;
using Puzzle.Predefine.Enum;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PositionAnalyzer.Utilities
{
    /// <summary>
    /// Helpers of the analyzer: symbol parsing (TCoreAPI symbols, sim "page:symbol" keys, display months), the
    /// server's time and the decimals values are shown with.
    /// </summary>
    public static class GlobalFunction
    {
        /// <summary>
        /// Fields 1 to 5 of the dotted symbol fill Type, Exchange, Variety, Month and CallPut; the strike is all
        /// after ".C." or ".P.". Null for null or empty input.
        /// </summary>
        public static TCoreSymbolInfo ParseTCoreSymbol(this string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
                return null;

            var objInfo = new TCoreSymbolInfo();
            var arrField = strSymbol.Split('.');
            if (arrField.Length > 1)
                objInfo.Type = arrField[1];
            if (arrField.Length > 2)
                objInfo.Exchange = arrField[2];
            if (arrField.Length > 3)
                objInfo.Variety = arrField[3];
            if (arrField.Length > 4)
                objInfo.Month = arrField[4];
            if (arrField.Length > 5)
                objInfo.CallPut = arrField[5];
            if (arrField.Length > 6)
            {
                int iStrikeIndex = strSymbol.IndexOf("." + arrField[5] + "." + arrField[6], StringComparison.Ordinal);
                objInfo.Strike = strSymbol.Substring(iStrikeIndex + arrField[5].Length + 2);
            }

            return objInfo;
        }

        /// <summary>A sim key "prefixN:symbol" gives (symbol, N); false for any other form.</summary>
        public static bool ParsePageSymbol(string strPageSymbol, out Tuple<string, int> tuplePageSymbol)
        {
            tuplePageSymbol = null;
            var arrPart = (strPageSymbol ?? "").Split(':');
            if (arrPart.Length != 2 || arrPart[0].Length == 0 || !int.TryParse(arrPart[0].Substring(arrPart[0].Length - 1), out int iPage))
                return false;
            tuplePageSymbol = Tuple.Create(arrPart[1], iPage);
            return true;
        }

        /// <summary>Drops the first two characters ("202401" shows as "2401"); "" for shorter input.</summary>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            if (string.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
                return "";
            return strMonth.Substring(2);
        }

        /// <summary>
        /// The month as the product's month list names it: a weekly TX/MX variety adds "W" and its week
        /// ("202401W2"), SR_MS adds "MS"; any other symbol gives its month.
        /// </summary>
        public static string GetSymbolMonth(TCoreSymbolInfo objSymbolInfo)
        {
            if (CheckVarietyIsTXWeek(objSymbolInfo.Variety, out int iWeek))
                return objSymbolInfo.Month + "W" + iWeek;
            if (objSymbolInfo.Variety == "SR_MS")
                return objSymbolInfo.Month + "MS";
            return objSymbolInfo.Month;
        }

        /// <summary>True for the weekly varieties TX1-TX5 and MX1-MX5, with their week.</summary>
        public static bool CheckVarietyIsTXWeek(string strVariety, out int iWeek)
        {
            iWeek = 0;
            return strVariety != null && strVariety.Length == 3
                && (strVariety.StartsWith("TX", StringComparison.Ordinal) || strVariety.StartsWith("MX", StringComparison.Ordinal))
                && int.TryParse(strVariety.Substring(2), out iWeek) && iWeek >= 1 && iWeek <= 5;
        }

        /// <summary>The server's date (yyyyMMdd) and time, as the global setting gives them.</summary>
        public static DateTime GetTimeNow()
        {
            string strDate = PositionAnalyzerModule.m_objIGobalSetting.GetServerDate();
            string strTime = PositionAnalyzerModule.m_objIGobalSetting.GetServerTime();
            return DateTime.Parse(strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2) + " " + strTime);
        }

        /// <summary>Decimals of money values: none when the margin setting asks for integers, else two.</summary>
        public static int GetDisplayDecimalPoint()
        {
            return PositionAnalyzerModule.m_objIGobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer ? 0 : 2;
        }

        /// <summary>Decimals of a tick size: 1 gives 0, 0.05 gives 2.</summary>
        public static int GetTickSizeDecimalPointCount(decimal dTickSize)
        {
            int iCount = 0;
            while (dTickSize != decimal.Truncate(dTickSize) && iCount < 28)
            {
                dTickSize *= 10;
                iCount++;
            }
            return iCount;
        }

        /// <summary>A display value, with "0" for one that is missing or "-".</summary>
        public static string ToStringOrZero(this string strValue)
        {
            return string.IsNullOrEmpty(strValue) || strValue == "-" ? "0" : strValue;
        }

        /// <summary>The first scroll viewer inside an element (a data grid's), or null.</summary>
        public static ScrollViewer GetScrollViewer(DependencyObject objElement)
        {
            if (objElement is ScrollViewer objScrollViewer)
                return objScrollViewer;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(objElement); i++)
            {
                var objResult = GetScrollViewer(VisualTreeHelper.GetChild(objElement, i));
                if (objResult != null)
                    return objResult;
            }
            return null;
        }
    }
}
