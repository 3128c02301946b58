using System.Collections.Generic;

namespace SpreadTechChart.Models
{
    /// <summary>
    /// 导出窗口数据结构
    /// </summary>
    internal class ExportInfo
    {
        public string Title { get; set; }       // sheet title

        /// <summary>
        /// The list is created in the constructor, so it is never null unless it is replaced with
        /// null.
        /// </summary>
        public List<DataModel> Data { get; set; }      // sheet data, 第一列为时间，第二列指标值

        /// <summary>
        /// The format string for the value column.
        /// </summary>
        public string ValueFormat { get; set; }         // Value format

        public ExportInfo()
        {
            Data = new List<DataModel>();
        }
    }
}
