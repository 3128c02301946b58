namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// X轴类型
    /// </summary>
    public enum XAxisType
    {
        /// <summary>
        /// 按照模拟标的物价格数据
        /// </summary>
        Price,

        /// <summary>
        /// 按照模拟标的物价价格变动百分比
        /// </summary>
        PricePercent,
    }
}
