/*
 * Rollover modifier that, from its constructor, receives mouse events other handlers already
 * marked handled and shows tooltips only in custom mode, and that swallows any exception from the
 * base mouse-move handling.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace M2UIControl.Modifier
{
    public class CustomRolloverModifier : RolloverModifier
    {
        public CustomRolloverModifier()
        {
            base.ReceiveHandledEvents = true;
            base.ShowTooltipOn = ShowTooltipOptions.Custom;
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            try
            {
                base.OnModifierMouseMove(e);
            }
            catch
            {
                // Deliberately ignored
            }
        }
    }
}
