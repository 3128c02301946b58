namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// 展示类型，持仓与模拟行情对比或眼持仓SIMS分开
    /// </summary>
    public enum DisplayTypeEnum
    {
        /// <summary>
        /// 持仓合并SIMS表
        /// </summary>
        PositionAndSIMs,

        /// <summary>
        /// 持仓与SIMS分开比较
        /// </summary>
        PositionVsSIMs,
    }
}
