using System;

namespace SpreadTechChart.Enums
{
    /// <summary>
    /// Enum, 圖表操作類型
    /// </summary>
    public enum ModifierType
    {
        /// <summary>
        /// 無作用
        /// </summary>
        None = 0,
        /// <summary>
        /// 縮放圖表
        /// </summary>
        Zoom,
        /// <summary>
        /// 平移圖表
        /// </summary>
        Pan,
        /// <summary>
        /// 添加一個複合註解
        /// </summary>
        CreateAnnotation,
    }
}
