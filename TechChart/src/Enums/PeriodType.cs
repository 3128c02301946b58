/*
 * Bar periods whose underlying values count minutes, so OneDay is 1440 (24 × 60) and None is 0.
 */
using System.ComponentModel;

namespace TechChart.Enums
{
    public enum PeriodType
    {
        [Description("None")]
        None,

        [Description("1分鐘")]
        OneMinute = 1,

        [Description("3分鐘")]
        ThreeMinutes = 3,

        [Description("5分鐘")]
        FiveMinutes = 5,

        [Description("15分鐘")]
        FifteenMinutes = 15,

        [Description("一天")]
        OneDay = 1440
    }
}
