/*
 * Plain data linking a line name to a chart name and an interval type.
 */
using M2UIControl.Enums;

namespace IntercommoditySpread.Models
{
    public class SubChartLineInfo
    {
        public string ChartName { get; set; }
        public string LineName { get; set; }
        public IntervalType IntervalType { get; set; }
    }
}
