namespace PositionModule.DataStruct
{
    /// <summary>
    /// Grid grouping choice; None keeps a flat list. Values are explicit so stored settings keep
    /// meaning if members are reordered.
    /// </summary>
    public enum PositionGroupingTypeEnum
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,

        /// <summary>
        /// 风控群组
        /// </summary>
        RiskGroup = 1,

        /// <summary>
        /// 账户
        /// </summary>
        Account = 2,

        /// <summary>
        /// 合约
        /// </summary>
        Contract = 3,

        /// <summary>
        /// 交易所
        /// </summary>
        Exchange = 4,

        /// <summary>
        /// 商品类别
        /// </summary>
        Product = 5,
    }
}
