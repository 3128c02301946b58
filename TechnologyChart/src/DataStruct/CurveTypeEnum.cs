namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// How a line series is drawn (LineRenderableSeriesViewModelWapperBase.LineType): a plain line,
    /// points, a step line, or a step line with points.
    /// </summary>
    public enum CurveTypeEnum
    {
        Line,
        Point,
        Digital,
        PointDigital
    }
}
