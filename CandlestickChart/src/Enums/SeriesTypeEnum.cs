namespace CandlestickChart.Enums
{
    /// <summary>
    /// A default or zero value means Candlestick, so None must be set explicitly.
    /// </summary>
    public enum SeriesTypeEnum
    {
        None = -1, //未知值
        Candlestick = 0, //蜡烛图
        OHLC = 1, //条形图
        Mountain = 2, //面积图
        Line = 3, //线图
        Column = 4, //条柱图
    }
}
