namespace ColorDialog.DataStruct
{
    /// <summary>
    /// 语言类
    /// </summary>
    internal class Language
    {
        /// <summary>
        /// 确认
        /// </summary>
        public string Determine { get; set; } = "OK";
        /// <summary>
        /// 取消
        /// </summary>
        public string Cancel { get; set; } = "Cancel";
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; } = "ColorDialog";
        /// <summary>
        /// 线宽
        /// </summary>
        public string Thickness { get; set; } = "Thickness";
    }
}
