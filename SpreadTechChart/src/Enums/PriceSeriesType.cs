using System;

namespace SpreadTechChart.Enums
{
    /// <summary>
    /// Enum, 價格序列顯示方式類型
    /// </summary>
    public enum PriceSeriesType
    {
        /// <summary>
        /// K棒
        /// </summary>
        Candle = 0,
        /// <summary>
        /// OCHL圖
        /// </summary>
        Ohlc,
        /// <summary>
        /// 陣列
        /// </summary>
        Mountain,
        /// <summary>
        /// 折線
        /// </summary>
        Line,
    }
}
