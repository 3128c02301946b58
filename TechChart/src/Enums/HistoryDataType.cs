/*
 * Ways historical prices may be adjusted; each Description attribute holds the display text for
 * that choice.
 */
using System.ComponentModel;

namespace TechChart.Enums
{
    public enum HistoryDataType
    {
        [Description("不還原")]
        Normal,
        [Description("除權除息")]
        Ex_Dividend,
        [Description("不復權")]
        Non_Adjust,
        [Description("向前復權")]
        Forward_Adjust,
        [Description("向後復權")]
        Back_Adjust,
    }
}
