/*
 * Contract for a chart line styler. It tracks the current color and thickness indexes and the
 * series view models, hands out a color and a thickness, records them, and reads or replaces both
 * lists as strings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;

using SciChart.Charting.Model.ChartSeries;

using PositionAnalyzerPortfolio.DataStruct;

namespace PositionAnalyzerPortfolio.Interface;

public interface ILineStatus
{
    public int CurrentColorIndex
    {
        get;
        set;
    }

    public int CurrentLineThicknessIndex
    {
        get;
        set;
    }

    public IEnumerable<IRenderableSeriesViewModel> RenderableSeriesViewModels
    {
        get;
        set;
    }

    public Color GetColor();

    public string GetColorList();

    public int GetLineThickness();

    public string GetLineThicknessList();

    public void RecordColor();

    public void RecordLineThickness();

    public void SetColorList(string strColorList);

    public void SetLineThicknessList(string strLineThicknessList);
}
