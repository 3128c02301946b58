/*
 * Cursor modifier preset to snap to the nearest data index with no interpolation and no tooltip,
 * and to receive events already handled by other modifiers. Exceptions from the base mouse-move
 * handler are swallowed.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace SpreadTechChart.Modifiers
{
    public class CustomCursorModifier : CursorModifier
    {
        public CustomCursorModifier()
        {
            UseInterpolation = false;
            ReceiveHandledEvents = true;
            ShowTooltip = false;
            base.SnappingMode = CursorSnappingMode.NearestIndex;
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            try
            {
                base.OnModifierMouseMove(e);
            }
            catch { }
        }
    }
}
