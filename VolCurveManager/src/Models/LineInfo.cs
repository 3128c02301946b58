using System.Windows.Media;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 線條資訊
    /// </summary>
    internal class LineInfo
    {
        /// <summary>
        /// 線條名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 線條顏色
        /// </summary>
        public Color LineColor { get; set; }

        /// <summary>
        /// 線條粗細
        /// </summary>
        public int LineThickness { get; set; }
    }
}
