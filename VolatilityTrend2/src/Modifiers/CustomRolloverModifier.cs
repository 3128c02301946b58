/*
 * A rollover modifier that also receives mouse events other modifiers have already handled and
 * shows its tooltip under every option. Any exception thrown by the base mouse-move handling is
 * swallowed, so that move simply leaves the rollover unchanged.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Extensions;
using SciChart.Core.Utility.Mouse;
using System.Windows;
using System.Windows.Controls;
using VolatilityTrend2.Models;
using VolatilityTrend2.ViewModels;
using VolatilityTrend2.Views;

namespace VolatilityTrend2.Modifiers
{
    public class CustomRolloverModifier
    : RolloverModifier
    {
        public CustomRolloverModifier()
        {
            ReceiveHandledEvents = true;
            ShowTooltipOn = ShowTooltipOptions.All;
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            try
            {
                base.OnModifierMouseMove(e);
            }
            catch
            {
            }
        }
    }
}
