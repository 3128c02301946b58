/*
 * The mouse wheel zooms by default and pans when Ctrl is held. OnScrolling is raised before the
 * base handling and OnScrolled after it.
 */
using System;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace TechChart.Modifiers
{
    public class CustomMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        public event Action OnScrolling;
        public event Action OnScrolled;

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            if (e.Modifier == MouseModifier.Ctrl)
            {
                //by time
                ActionType = ActionType.Pan;
            }
            else
            {
                ActionType = ActionType.Zoom;
            }
            // The modifier is cleared after the action is chosen, so the base handles the event as
            // plain wheel input.
            e.Modifier = MouseModifier.None;

            OnScrolling?.Invoke();

            base.OnModifierMouseWheel(e);

            OnScrolled?.Invoke();
        }
    }
}
