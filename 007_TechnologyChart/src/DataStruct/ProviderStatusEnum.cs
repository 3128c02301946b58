namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 数据提供者状态
    /// </summary>
    public enum ProviderStatusEnum
    {
        /// <summary>
        /// Finished is the first member, value 0, so an unset field holds it.
        /// </summary>
        Finished,

        Order,

        Reviced,

        Make
    }
}
