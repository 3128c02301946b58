namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 线条粗细类型
    /// </summary>
    public enum LineThicknessTypeEmun
    {
        /// <summary>
        /// 较细
        /// </summary>
        Small = 1,

        /// <summary>
        /// 中等
        /// </summary>
        Mid = 2,

        /// <summary>
        /// 粗
        /// </summary>
        Heavry = 3,

        /// <summary>
        /// 特粗
        /// </summary>
        Most = 4,
    }
}
