/*
 * Makes the mouse wheel pan the chart while Ctrl is held and zoom otherwise, then clears the
 * modifier so the base wheel handler treats both cases alike.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace CandlestickChart.Tools
{
  public class CandlestickChartMouseWheelZoomModifier : MouseWheelZoomModifier
  {
    public override void OnModifierMouseWheel(ModifierMouseArgs e)
    {
      var modifier = e.Modifier;
      if (modifier == MouseModifier.Ctrl)
        this.ActionType = SciChart.Charting.ActionType.Pan;
      else
        this.ActionType = SciChart.Charting.ActionType.Zoom;
      e.Modifier = MouseModifier.None;
      base.OnModifierMouseWheel(e);
    }
  }
}
