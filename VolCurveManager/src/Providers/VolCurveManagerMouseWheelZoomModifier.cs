/*
 * Replaces the default mouse-wheel handling. Ctrl plus wheel is treated as zoom and a plain wheel
 * as pan, and the direction is passed to subscribers first. The built-in SciChart behaviour runs
 * only when no subscriber claims the event.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System;
using VolCurveManager.Enums;

namespace VolCurveManager.Providers
{
    /// <summary>
    /// VolCurveManager用滑鼠滾輪控制Zoom事件
    /// </summary>
    public class VolCurveManagerMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        /// <summary>
        /// 縮放事件攔截
        /// </summary>
        public event Func<ChartDirection, bool> OnZoom;

        /// <summary>
        /// 平移事件攔截
        /// </summary>
        public event Func<ChartDirection, bool> OnPan;
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            bool? bIsInterceptEvent = null;
            // ActionType is set before the handlers run so that, if the base class does act, it
            // zooms or pans to match. A Delta of zero counts as the positive direction: ZoomIn or
            // PanLeft.
            if (e.Modifier == MouseModifier.Ctrl)
            {
                ActionType = ActionType.Zoom;
                if (e.Delta >= 0)
                {
                    bIsInterceptEvent = OnZoom?.Invoke(ChartDirection.ZoomIn);
                }
                else
                {
                    bIsInterceptEvent = OnZoom?.Invoke(ChartDirection.ZoomOut);
                }
            }
            else
            {
                ActionType = ActionType.Pan;
                if (e.Delta >= 0)
                {
                    bIsInterceptEvent = OnPan?.Invoke(ChartDirection.PanLeft);
                }
                else
                {
                    bIsInterceptEvent = OnPan?.Invoke(ChartDirection.PanRight);
                }
            }

            // A null result (no subscriber) and false both let the base class act. With several
            // subscribers, only the last handler's return value counts, as is usual for a
            // multicast Func.
            if (bIsInterceptEvent != true)
            {
                // The modifier is cleared before the wheel event is passed to the base class.
                e.Modifier = MouseModifier.None;
                base.OnModifierMouseWheel(e);
            }
        }
    }
}
