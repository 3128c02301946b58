/*
 * Names one line in a chart together with its interval type.
 */
using M2UIControl.Enums;

namespace SellAndBuyDev.Models
{
    public class SubChartLineInfo
    {
        public string ChartName { get; set; }
        public string LineName { get; set; }
        public IntervalType IntervalType { get; set; }
    }
}
