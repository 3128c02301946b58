using System.Windows.Media;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 圖表線條控制項目
    /// </summary>
    public class ChartLineControl
    {
        /// <summary>
        /// 控制項目顏色
        /// </summary>
        public SolidColorBrush LineColor { get; set; }
        /// <summary>
        /// 控制項目名稱
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 線條粗細
        /// </summary>
        public int LineThickness { get; set; }
        /// <summary>
        /// 控制項目是否可視
        /// </summary>
        public bool IsLineVisible { get; set; }
    }
}
