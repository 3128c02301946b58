/*
 * Wheel modifier that pans by default and zooms when Shift is held. It raises OnScrolling before
 * and OnScrolled after the base handler, so subscribers see both sides of each wheel step.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System;

namespace SpreadTechChart.Modifiers
{
    public class CustomMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        public event Action OnScrolling;
        public event Action OnScrolled;
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            if (e.Modifier == MouseModifier.Shift)  // 设定为收缩窗口
            {
                ActionType = ActionType.Zoom;
            }
            else
                ActionType = ActionType.Pan;
            // The modifier is cleared after ActionType has been chosen, so the base handler
            // receives a plain wheel event with the action already decided.
            e.Modifier = MouseModifier.None;
            OnScrolling?.Invoke();                       // 记录滚动前的状态
            base.OnModifierMouseWheel(e);
            OnScrolled?.Invoke();                        // 记录滚动后的状态
        }
    }
}
