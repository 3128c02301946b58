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

        Make,

        /// <summary>
        /// Ready for a new request: the value an unset status holds, the same as Finished, so a
        /// maker or provider that has finished may be asked again (reload, older history).
        /// </summary>
        None = Finished,

        Initialized = Finished
    }
}
