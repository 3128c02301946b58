/*
 * Maps the wheel to zoom on both axes while Ctrl is held and to horizontal panning otherwise. It
 * then clears the key modifier on the args before handing them to SciChart's wheel handler, and
 * swallows any exception that handler throws.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace OptionSkew.Modifiers
{
    internal class SciChartMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            if (e.Modifier == MouseModifier.Ctrl)
            {
                base.XyDirection = XyDirection.XYDirection;
                base.ActionType = ActionType.Zoom;
            }
            else
            {
                base.XyDirection = XyDirection.XDirection;
                base.ActionType = ActionType.Pan;
            }
            e.Modifier = MouseModifier.None;
            try
            {
                base.OnModifierMouseWheel(e);
            }
            catch
            { }
        }
    }
}
