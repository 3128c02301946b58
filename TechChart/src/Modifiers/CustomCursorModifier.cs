using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace TechChart.Modifiers
{
    /// <summary>
    /// Custom CursorModifier with little change
    /// Adding handled events in its order
    /// </summary>
    public class CustomCursorModifier : CursorModifier
    {
        public CustomCursorModifier()
        {
            UseInterpolation = false;
            // Handled events still reach the cursor, so the crosshair keeps tracking after another
            // modifier has handled the move.
            ReceiveHandledEvents = true;
            ShowTooltip = false;
        }

        /// <summary>
        /// Exceptions from the base cursor handling are swallowed.
        /// </summary>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            try
            {
                base.OnModifierMouseMove(e);
            }
            catch
            {
                // ignored
            }
        }
    }
}
