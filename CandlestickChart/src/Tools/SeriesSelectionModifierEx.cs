/*
 * Series selection modifier that skips the base handling of slave mouse events, so only direct
 * mouse input on its own chart reaches selection.
 */
using System.Windows;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;
namespace CandlestickChart.Tools
{
    public class SeriesSelectionModifierEx : SeriesSelectionModifier
    {
        protected override void HandleSlaveMouseEvent(Point mousePoint)
        {
        }

    }
}
