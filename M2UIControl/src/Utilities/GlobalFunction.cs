/*
 * Static helpers for trading-session charts. CanDraw tests a clock time against session open and
 * close times, and TryGetDrawableTime and the realtime overload of AdjustPeriodTime build on it.
 * The AdjustPeriodTime overloads and GetOpenTime snap times up to interval boundaries, while
 * ConvertToMinTime and ConvertToZeroSecond round to whole minutes. Trade-day stepping asks the
 * quote service about holidays, and the remaining helpers handle searching, comparison, sort
 * checks and text colour.
 */
using M2UIControl.Enums;
using M2UIControl.Models;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// 全域的靜態函式
    /// </summary>
    
    public static class GlobalFunction
    {
        /// <summary>
        /// 判斷時間點是否為交易時間
        /// </summary>
        /// <param name="daTime">時間</param>
        /// <param name="tradingTimeInfo">交易時段</param>
        /// <param name="includeOpenTime">是否包含開盤時間</param>
        /// <returns>結果</returns>
        public static bool CanDraw(DateTime daTime, List<TradingTimeInfo> tradingTimeInfo, bool includeOpenTime = false)
        {
            // Only the time of day is compared, encoded as HHMMSS integers: 13:45:00 becomes
            // 134500. Sessions are scanned in order and the first match returns true; an empty
            // list returns false.
            foreach (var infoTradingTime in tradingTimeInfo)//逐一檢查每個交易時段
            {
                int iOpenTime = infoTradingTime.OpenTime.Hour * 10000 + infoTradingTime.OpenTime.Minute * 100 + infoTradingTime.OpenTime.Second;
                int iCloseTime = infoTradingTime.CloseTime.Hour * 10000 + infoTradingTime.CloseTime.Minute * 100 + infoTradingTime.CloseTime.Second;
                int iDrawTime = daTime.Hour * 10000 + daTime.Minute * 100 + daTime.Second;

                // With open 08:45:00 and close 13:45:00, 08:45:00 is drawable only when
                // includeOpenTime is true, while 13:45:00 is drawable either way.
                if (iOpenTime < iCloseTime)//如果開盤時間小於收盤時間，就判斷當前時間大於開盤時間，且小於等於收盤時間
                {
                    if (includeOpenTime)
                    {
                        if (iOpenTime <= iDrawTime && iDrawTime <= iCloseTime)
                            return true;
                    }
                    else
                    {
                        if (iOpenTime < iDrawTime && iDrawTime <= iCloseTime)
                            return true;
                    }
                }
                else//如果開盤時間大於等於收盤時間(跨日)，就判斷當前時間大於開盤時間，或者當前時間小於等於收盤時間
                {
                    // For an overnight session such as open 15:00:00 and close 05:00:00, 16:00:00
                    // matches on the open side and 04:00:00 on the close side; an open equal to
                    // the close lands here and matches every time.
                    if (includeOpenTime)
                    {
                        if (iOpenTime <= iDrawTime || iDrawTime <= iCloseTime)
                            return true;
                    }
                    else
                    {
                        if (iOpenTime < iDrawTime || iDrawTime <= iCloseTime)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 取得可被繪製的時間點
        /// </summary>
        /// <param name="daTime">輸入的時間</param>
        /// <param name="tradingTimeInfo">交易時段</param>
        /// <param name="daDrawableTime">輸出的可被繪製時間</param>
        /// <returns>是否可被繪製時間</returns>
        public static bool TryGetDrawableTime(DateTime daTime, List<TradingTimeInfo> tradingTimeInfo, out DateTime daDrawableTime)
        {
            // The input comes back unchanged unless it is drawable and one minute later is not,
            // that is, it lies in a session's last minute; then the seconds are cut. With close
            // 13:45:00, 13:44:30 becomes 13:44:00 because 13:45:30 is outside.
            daDrawableTime = daTime;

            if (CanDraw(daTime, tradingTimeInfo))
            {
                if (!CanDraw(daTime.AddMinutes(1), tradingTimeInfo))
                {
                    daDrawableTime = GlobalFunction.ConvertToZeroSecond(daTime);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判斷某個日期是否為假日
        /// </summary>
        /// <param name="daTime">日期</param>
        /// <param name="strSymbol">商品代號</param>
        /// <returns>是否為假日</returns>
        internal static bool IsHoliday(DateTime daTime, string strSymbol)
        {
            // Delegates to the shared quote service with the date formatted as yyyyMMdd, so the
            // time of day plays no part.
            return GlobalDefine.QuoteService.IsHoliday(daTime.ToString("yyyyMMdd"), strSymbol);
        }

        /// <summary>
        /// 取得往前的交易日
        /// </summary>
        /// <param name="daTime">日期</param>
        /// <param name="strSymbol">商品代號</param>
        /// <param name="includeToday">是否包含日期本身</param>
        /// <returns>往前的交易日</returns>
        internal static DateTime GetPreviousTradeTime(DateTime daTime, string strSymbol, bool includeToday)
        {
            // Steps back one day at a time until the quote service reports a non-holiday; the loop
            // ends only when it finds one. The time of day is carried over unchanged.
            if (!includeToday)
                daTime = daTime.AddDays(-1);
            while (IsHoliday(daTime, strSymbol))
            {
                daTime = daTime.AddDays(-1);
            }

            return daTime;
        }

        /// <summary>
        /// 取得往後的交易日
        /// </summary>
        /// <param name="daTime">日期</param>
        /// <param name="strSymbol">商品代號</param>
        /// <param name="includeToday">是否包含日期本身</param>
        /// <returns>往後的交易日</returns>
        internal static DateTime GetNextTradeTime(DateTime daTime, string strSymbol, bool includeToday)
        {
            // Mirrors GetPreviousTradeTime but steps forward.
            if (!includeToday)
                daTime = daTime.AddDays(1);
            while (IsHoliday(daTime, strSymbol))
            {
                daTime = daTime.AddDays(1);
            }

            return daTime;
        }

        /// <summary>
        /// 計算開盤時間
        /// </summary>
        /// <param name="m_arrTradingTimeInfo">交易時段</param>
        /// <param name="intervalType">Interval的類型</param>
        /// <param name="interval">Interval(*類型)</param>
        /// <param name="daOpenTime">開盤時間</param>
        /// <returns>Success</returns>
        internal static bool GetOpenTime(List<TradingTimeInfo> m_arrTradingTimeInfo, IntervalType intervalType, int interval, out DateTime daOpenTime)
        {
            // Only the first session's open time is used; an empty list returns false with the
            // default DateTime.
            if (m_arrTradingTimeInfo.Count == 0)
            {
                daOpenTime = default(DateTime);
                return false;
            }
            interval = interval == 0 ? 1 : interval;
            daOpenTime = m_arrTradingTimeInfo[0].OpenTime;
            if (intervalType == IntervalType.Second)
            {
                // Moves to the next multiple of interval strictly after the open: open 08:45:03
                // with a 5-second interval adds 5 - 3 = 2 to give 08:45:05, and an open already on
                // a boundary moves a full interval.
                int iSecond = interval - daOpenTime.Second % interval;
                daOpenTime = daOpenTime.AddSeconds(iSecond);
            }
            else
            {
                // Seconds are cleared and minutes advanced the same way: open 08:46:30 with
                // interval 5 gives 46 % 5 = 1, adds 4 minutes to 08:46:00 and returns 08:50:00;
                // open 08:45:00 also returns 08:50:00.
                int iMinute = interval - daOpenTime.Minute % interval;
                daOpenTime = daOpenTime.AddSeconds(-daOpenTime.Second);
                daOpenTime = daOpenTime.AddMinutes(iMinute);
            }

            return true;
        }

        /// <summary>
        /// 根據背景色計算出文字要使用黑色還是白色
        /// </summary>
        /// <param name="daBackground">背景色</param>
        /// <returns>文字色</returns>
        public static Color CalculateForegroundColor(Color daBackground)
        {
            // Relative luminance with the standard weights on the linear scRGB channels, where
            // anything below 0.45 counts as dark. Pure red gives 0.2126, so text is white; pure
            // green gives 0.7152, so text is black.
            var fLuminosity = (0.2126 * daBackground.ScR) + (0.7152 * daBackground.ScG) + (0.0722 * daBackground.ScB);
            if (fLuminosity < 0.45)
                return Colors.White;
            else
                return Colors.Black;
        }

        /// <summary>
        /// 轉換為分鐘首次交易時間點
        /// </summary>
        /// <param name="daTime">原時間點</param>
        /// <returns>找到的時間點</returns>
        public static DateTime ConvertToMinTime(DateTime daTime)
        {
            // Rounds up to the next whole minute: 09:01:30 becomes 09:02:00, while 09:01:00 is
            // unchanged.
            if (daTime.Second != 0)
            {
                daTime = daTime.AddMinutes(1);
            }

            // 轉換成整分鐘
            daTime = daTime.AddSeconds(daTime.Second * -1);
            return daTime;
        }

        /// <summary>
        /// 轉換為簡單分鐘時間點
        /// </summary>
        /// <param name="daTime">原時間點</param>
        /// <returns>找到的時間點</returns>
        public static DateTime ConvertToZeroSecond(DateTime daTime)
        {
            // 轉換成整分鐘
            daTime = daTime.AddSeconds(daTime.Second * -1);
            return daTime;
        }

        /// <summary>
        /// 二分搜尋
        /// </summary>
        /// <typeparam name="T">Source類型</typeparam>
        /// <param name="source">Source</param>
        /// <param name="target">Search Target</param>
        /// <returns>Found Id</returns>
        internal static int BinarySearch<T>(IList<T> source, T target)
        {
            // Requires source to be sorted ascending under Comparer<T>.Default; returns the index
            // of a matching element, which may be any one of several duplicates, or -1 when none
            // matches or the list is empty.
            int iLowId = 0;
            int iHighId = source.Count - 1;
            int iMiddleId;
            var comparer = Comparer<T>.Default;

            while (iLowId <= iHighId)
            {
                iMiddleId = (iLowId + iHighId) / 2;
                int iDistance = comparer.Compare(source[iMiddleId], target);
                if (iDistance < 0)
                {
                    iLowId = iMiddleId + 1;
                }
                else if (iDistance > 0)
                {
                    iHighId = iMiddleId - 1;
                }
                else
                {
                    return iMiddleId;
                }
            }
            return -1;
        }

        /// <summary>
        /// 判斷是否幾乎相等
        /// </summary>
        /// <param name="a">數值A</param>
        /// <param name="b">數值B</param>
        /// <returns>結果</returns>
        public static bool AlmostEqual(this double a, double b)
        {
            // Uses an absolute tolerance of 1e-7, so 0.1 + 0.2 and 0.3 count as equal; the
            // tolerance does not scale with the size of the values.
            return Math.Abs(a - b) < 0.0000001;
        }

        /// <summary>
        /// 判斷清單是否已排序過
        /// </summary>
        /// <typeparam name="T">清單型別</typeparam>
        /// <param name="list">清單</param>
        /// <returns>結果</returns>
        public static bool IsSorted<T>(this IList<T> list)
        {
            // Checks for non-decreasing order, so equal neighbours are allowed; empty and
            // one-element lists count as sorted.
            var comparer = Comparer<T>.Default;
            for (int i = 1; i < list.Count; i++)
            {
                if (comparer.Compare(list[i - 1], list[i]) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 調整時間週期(計算檢查交易時段)
        /// </summary>
        /// <param name="objTime">時間</param>
        /// <param name="enumIntervalType">週期類型</param>
        /// <param name="iInterval">週期間隔</param>
        /// <param name="bIsRealTime">是否為即時數據</param>
        /// <param name="arrTradingTimeInfo">交易時段</param>
        /// <returns></returns>
        public static DateTime AdjustPeriodTime(DateTime objTime, IntervalType enumIntervalType, int iInterval, bool bIsRealTime, List<TradingTimeInfo> arrTradingTimeInfo)
        {
            if (iInterval == 0)
                iInterval = 1;
            int iTimeAmount = 0;
            int iDistance = 0;
            DateTime daTradeTime;
            if (enumIntervalType == IntervalType.Second)
            {
                int iSecond = objTime.Second;
                if (iInterval != 1)
                {
                    // Rounds seconds up to the interval: 09:00:07 with interval 5 gives ceil(7 /
                    // 5) * 5 = 10, so 3 seconds are added; 58 gives 60 and rolls into the next
                    // minute.
                    iSecond = ((int)Math.Ceiling(objTime.Second / (decimal)iInterval)) * iInterval;
                }

                iDistance = iSecond - objTime.Second;
                daTradeTime = objTime.AddSeconds(iDistance);
            }
            else
            {
                // Realtime minute data rounds up to the whole minute but steps back one minute if
                // rounding left the session: with close 13:44:30, 13:44:20 rounds to 13:45:00,
                // which is outside, so 13:44:00 is used.
                if (bIsRealTime)
                {
                    // 即時數據需判斷當前是否為交易時段，若是但結果為非交易時段，則Base需移至上一分鐘
                    var bBeforeConvert = CanDraw(objTime, arrTradingTimeInfo);
                    objTime = GlobalFunction.ConvertToMinTime(objTime);
                    var bAfterConvert = CanDraw(objTime, arrTradingTimeInfo);
                    if (bBeforeConvert && !bAfterConvert)
                    {
                        objTime = objTime.AddMinutes(-1);
                    }
                }
                else
                {
                    objTime = GlobalFunction.ConvertToZeroSecond(objTime);
                }

                // Minutes round up to a multiple of the interval: 13:44 with interval 5 gives 45,
                // so 13:45:00; minute 58 gives 60 and carries into the next hour. Every non-Second
                // IntervalType, Day included, takes this branch.
                iTimeAmount = ((int)Math.Ceiling(objTime.Minute / (decimal)iInterval)) * iInterval;
                iDistance = iTimeAmount - objTime.Minute;
                daTradeTime = objTime.AddMinutes(iDistance);
            }

            return daTradeTime;
        }

        /// <summary>
        /// 調整時間週期(單純計算)
        /// </summary>
        /// <param name="objTime">時間</param>
        /// <param name="enumIntervalType">週期類型</param>
        /// <param name="iInterval">週期間隔</param>
        /// <returns></returns>
        public static DateTime AdjustPeriodTime(DateTime objTime, IntervalType enumIntervalType, int iInterval)
        {
            // Rounds the same way as the other overload but without the session check; every
            // non-Second type cuts the seconds before rounding.
            if (iInterval == 0)
                iInterval = 1;
            int iTimeAmount = 0;
            int iDistance = 0;
            DateTime daTradeTime;
            if (enumIntervalType == IntervalType.Second)
            {
                int iSecond = objTime.Second;
                if (iInterval != 1)
                {
                    iSecond = ((int)Math.Ceiling(objTime.Second / (decimal)iInterval)) * iInterval;
                }

                iDistance = iSecond - objTime.Second;
                daTradeTime = objTime.AddSeconds(iDistance);
            }
            else
            {
                objTime = GlobalFunction.ConvertToZeroSecond(objTime);
                iTimeAmount = ((int)Math.Ceiling(objTime.Minute / (decimal)iInterval)) * iInterval;
                iDistance = iTimeAmount - objTime.Minute;
                daTradeTime = objTime.AddMinutes(iDistance);
            }

            return daTradeTime;
        }
    }
}
