/*
 * Reuses SciChart's wheel zoom modifier for two actions: Ctrl with the wheel zooms the X range,
 * and the plain wheel pans it. OnScrolling fires just before the base handler changes the range
 * and OnScrolled right after, so subscribers can bracket each wheel step.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Core.Utility.Mouse;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;
using Timer = System.Timers.Timer;

namespace VolatilityTrend2.Providers
{
    // 處理滾輪與左鍵拖動的衝突，滾輪時左右移動線圖
    public class VolatilityTrend2MouseWheelZoomModifier 
        : MouseWheelZoomModifier
    {
        public event Action OnScrolling;
        public event Action OnScrolled;

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // Ctrl + 滾輪: 放大縮小x軸顯示的範圍
            // 滾輪:        左右移動顯示的x軸範圍
            if (e.Modifier == MouseModifier.Ctrl)
            {
                // The action is chosen again on every wheel event and before the base call, so it
                // always follows the keys held for that step.
                ActionType = SciChart.Charting.ActionType.Zoom;
            }
            else 
            {
                ActionType = SciChart.Charting.ActionType.Pan;
            }

            // MouseWheelZoomModifier內有寫當Control鎖定中，不能左右移動
            // 在此轉換把內部Modifier的種類轉到其他Modifier
            e.Modifier = MouseModifier.None;

            // Both events fire on every wheel event, whether it zooms or pans.
            OnScrolling?.Invoke();
            base.OnModifierMouseWheel(e);
            OnScrolled?.Invoke();
        }
    }
}
