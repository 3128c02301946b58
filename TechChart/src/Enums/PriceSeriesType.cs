/*
 * Ways to draw the price series (candles, OHLC bars, mountain area or line), each with display
 * text.
 */
using System.ComponentModel;

namespace TechChart.Enums
{
    public enum PriceSeriesType
    {
        [Description("蠟燭")]
        Candle,

        [Description("OHLC")]
        Ohlc,

        [Description("高山流水")]
        Mountain,

        [Description("轉折點")]
        Line
    }
}
