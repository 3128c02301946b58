namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 指标类型
    /// </summary>
    public enum IndicatorTypeEnum
    {
        /// <summary>
        /// 价格平均值
        /// </summary>
        Avg_Price,

        /// <summary>
        /// 成交量平均值
        /// </summary>
        Avg_Volume,

        /// <summary>
        /// 价格加权移动均值
        /// </summary>
        WMA_Price,
        
        /// <summary>
        /// 成交量加权移动均值
        /// </summary>
        WMA_Volume,

        /// <summary>
        /// 价格简单移动平均线
        /// </summary>
        SMA_Price,

        /// <summary>
        /// 成交量位简单移动平均线
        /// </summary>
        SMA_Volume,

        /// <summary>
        /// 价格指数均值
        /// </summary>
        EMA_Price,

        /// <summary>
        /// 成交量指数均值
        /// </summary>
        EMA_Volume,

        /// <summary>
        /// 抛物线指标
        /// </summary>
        SAR,

        /// <summary>
        /// 布林带
        /// </summary>
        Bollinger,

        /// <summary>
        /// 成交量
        /// </summary>
        Volume,
    }
}
