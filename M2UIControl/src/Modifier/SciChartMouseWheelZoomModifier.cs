/*
 * Mouse-wheel modifier that zooms when exactly Shift is held and pans otherwise, so Shift with
 * Ctrl pans; OnScrolling fires before the base handling and OnScrolled after it, even when the
 * base throws, because that exception is swallowed.
 */
using System;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace M2UIControl.Modifier
{
    internal class SciChartMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        public event Action OnScrolling;
        public event Action OnScrolled;

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            if (e.Modifier == MouseModifier.Shift)
            {
                this.ActionType = ActionType.Zoom;  //Zooming
            }
            else
            {
                this.ActionType = ActionType.Pan;  //PlotArea Panning
            }
            // Cleared after the action type is chosen, so the base handler sees no modifier key.
            e.Modifier = MouseModifier.None;

            OnScrolling?.Invoke();
            try
            {
                base.OnModifierMouseWheel(e);
            }
            catch
            {
                // ignored
            }
            OnScrolled?.Invoke();
        }
    }
}
