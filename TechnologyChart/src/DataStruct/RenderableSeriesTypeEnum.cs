/*
 * Lists the drawing styles a chart series can take: bars, candles, line, mountain.
 */
namespace TechnologyChart.DataStruct
{
    public enum RenderableSeriesTypeEnum
    {
        Bars,
        Candles,
        Line,
        Mountain
    }
}
