namespace IntercommoditySpread.Enums
{
    /// <summary>
    /// 模板的类型
    /// </summary>
    internal enum TemplateItemType
    {
        /// <summary>
        /// 未定义类型
        /// </summary>
        None,

        /// <summary>
        /// 全局样式
        /// </summary>
        Global,
        
        /// <summary>
        /// 对应TreeMenu中的图线类型
        /// </summary>
        Chart,

        /// <summary>
        /// 对应TreeMenu中的指标类型
        /// </summary>
        Indicator
    }
}
