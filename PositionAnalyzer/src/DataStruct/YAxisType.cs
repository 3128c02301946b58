namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// Y轴类型
    /// </summary>
    public enum YAxisType
    {
        /// <summary>
        /// 浮动盈亏
        /// </summary>
        PnLFloatProfitByDay,

        /// <summary>
        /// 累计盈亏
        /// </summary>
        PnLFloatProfitByTrade,

        /// <summary>
        /// 标的资产价格变动1%的Delta
        /// </summary>
        Delta,

        /// <summary>
        /// 标的价格变动1%的Gamma
        /// </summary>
        Gamma,

        /// <summary>
        /// 天数（剩余交易天数）变动1天的Theta
        /// </summary>
        Theta,

        /// <summary>
        /// 隐含波动率（IV）变动1%的Vega
        /// </summary>
        Vega,

        /// <summary>
        /// 隐含利率变动0.01%的Rho
        /// </summary>
        Rho,

        /// <summary>
        /// Vanna
        /// </summary>
        Vanna,

        /// <summary>
        /// Speed
        /// </summary>
        Speed,
    }
}
