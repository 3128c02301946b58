namespace OptionsMatrix.DataStruct
{
    /// <summary>
    /// 选择列的类型
    /// </summary>
    public enum ColumnValueSourceTypeEnum
    {
        /// <summary>
        /// Order matters wherever the enum is stored or bound by its numeric value; append new
        /// members at the end.
        /// </summary>
        MidPrice,  //即时价
        Last,  //成交价
        TradedVolume,  //当天成交量
        OpenInterest,  //持仓量
        Impliedvolatility,  //隐含波动率
        MIV,  //市场隐含波动率
        BIV,  //买入隐含波动率
        SIV,  //卖出隐含波动率
        CIV,  //买卖隐含平均波动率
        /// <summary>
        /// PIV shares the same source field as CIV; the call column uses CIV and the put column
        /// uses PIV.
        /// </summary>
        PIV,  //买卖隐含平均波动率
        Delta, //delta
        Vega, //vega
        ExtrinsicValue,  //外在价值
        SettlementImpliedvolatility,  //结算隐含波动率
        ImpliedvolatilityChange,  //隐含波动率变化值
        ImpliedvolatilityChangePercent,  //隐含波动率变化率
        PnL, //盈亏
        STD, //股票标准差
        SimPosition,  //模拟持仓量
        Position //持仓量
    }
}
