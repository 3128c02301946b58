namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// 鼠标光标类型
    /// </summary>
    public enum CursorTypeEnum
    {
        /// <summary>
        /// 默认指针
        /// </summary>
        Default,

        /// <summary>
        /// 十字指针
        /// </summary>
        Plus,

        /// <summary>
        /// 点指针
        /// </summary>
        Point,

        /// <summary>
        /// 橡皮擦指针
        /// </summary>
        Eraser
    }
}
