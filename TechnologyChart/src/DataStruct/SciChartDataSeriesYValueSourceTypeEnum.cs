/*
 * Names the bar field, or the combined field spelled out in the member name, that supplies a
 * series' Y values.
 */
namespace TechnologyChart.DataStruct
{
    public enum SciChartDataSeriesYValueSourceTypeEnum
    {
        Open,
        High,
        Low,
        Close,
        Volume,
        HighAddLowDiv2,
        HighAddLowAddCloseDiv3,
        OpenAddHighAddLowAddCloseDiv4
    }
}
