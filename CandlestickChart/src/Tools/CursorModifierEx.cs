/*
 * Treats every mouse move as a master event so the base cursor always draws. Non-master args are
 * replaced by new ones that carry only the position, with no buttons or modifiers.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System.Windows;

namespace CandlestickChart.Tools
{
  public class CursorModifierEx : CursorModifier
  {
    public override void OnModifierMouseMove(ModifierMouseArgs e)
    {
      if (!e.IsMaster)
      {
        e = new ModifierMouseArgs(new Point(e.MousePoint.X, e.MousePoint.Y), MouseButtons.None, MouseModifier.None, 0, true, null);
      }

      e.IsMaster = true;
      base.OnModifierMouseMove(e);
    }
  }
}
