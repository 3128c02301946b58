/*
 * Keeps the standard double-click zoom-to-extents and adds an event raised after it.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System;

namespace VolCurveManager.Providers
{
    /// <summary>
    /// 修改方法回傳值
    /// </summary>
    internal class VolCurveManagerZoomExtentsModifier : ZoomExtentsModifier
    {
        /// <summary>
        /// 雙擊時事件
        /// </summary>
        public event Action OnUserZoomExtents;

        /// <summary>
        /// 按兩下時觸發的事件
        /// </summary>
        /// <param name="e">傳入的動作</param>
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            base.OnModifierDoubleClick(e);
            // This is raised after the base call, so subscribers see the axes already reset to
            // their full range.
            OnUserZoomExtents?.Invoke();
        }
    }
}
